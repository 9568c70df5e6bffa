/*
 * Defines the response for creating a Beleg: Handle, BelegnummerFormatiert, ResultNumber,
 * ResultText and ErrorText, each stored in the container under its property name. The
 * parameterless constructor seeds every field and extends KeyValue from Handle and
 * BelegnummerFormatiert. The other constructors only set CanPost and HasTemplate and leave field
 * values alone.
 */
using System.Web;

using Sagede.Core.Data;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBasisBelegServiceResponseDTO : AbstractServiceResourceDTO
    {
        public CreateBasisBelegServiceResponseDTO()
        {
            CanPost = true;
            HasTemplate = true;
            Handle = 0;
            BelegnummerFormatiert = string.Empty;
            // Appends "Handle:=0;" and then "BelegnummerFormatiert:=;" to whatever KeyValue
            // already held. These lines must come after the assignments above because they read
            // the current values at this moment.
            KeyValue = KeyValue + nameof(Handle) + ":=" + Handle + ";";
            KeyValue = KeyValue + nameof(BelegnummerFormatiert) + ":=" + BelegnummerFormatiert + ";";
            BelegnummerFormatiert = string.Empty;

            ResultNumber = 0;
            ResultText = string.Empty;
            ErrorText = string.Empty;
        }

        /// <summary>
        /// Wraps an existing container, and unlike the parameterless constructor it resets no
        /// field.
        /// </summary>
        public CreateBasisBelegServiceResponseDTO(IDataContainerElement container)
            : base(container)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBasisBelegServiceResponseDTO(string name, string pluralName, bool createList) : base(name, pluralName, createList)
        {
            CanPost = true;
            HasTemplate = true;
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public int Handle
        {
            // Getter and setter use the same key through nameof, so renaming the property renames
            // the stored key too.
            get { return GetValue<int>(nameof(Handle)); }
            set { this[nameof(Handle)] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string BelegnummerFormatiert
        {
            get { return GetValue<string>(nameof(BelegnummerFormatiert)); }
            set { this[nameof(BelegnummerFormatiert)] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public int ResultNumber
        {
            get { return GetValue<int>(nameof(ResultNumber)); }
            set { this[nameof(ResultNumber)] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = true)]
        public string ResultText
        {
            get { return GetValue<string>(nameof(ResultText)); }
            set { this[nameof(ResultText)] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = true)]
        public string ErrorText
        {
            get { return GetValue<string>(nameof(ErrorText)); }
            set { this[nameof(ErrorText)] = value; }
        }
    }
}
