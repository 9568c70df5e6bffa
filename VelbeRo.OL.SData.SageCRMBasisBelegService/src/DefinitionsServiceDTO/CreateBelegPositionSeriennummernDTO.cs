/*
 * Describes Seriennummer entries of a Beleg position: each entry carries one mandatory
 * Seriennummer string, and CreateBelegPositionSeriennummernDTO is a typed set of them. The
 * parameterless constructor chains to the three-argument one for the capability flags, then seeds
 * Seriennummer and adds it to KeyValue.
 */
using System.Web;

using Sagede.Core.Data;

using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Attributes;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBelegPositionSeriennummernDTO : DataContainerSet<CreateBelegPositionSeriennummerDTO>
    {
        public CreateBelegPositionSeriennummernDTO() : base() { }
    }

    public class CreateBelegPositionSeriennummerDTO : AbstractServiceResourceDTO
    {
        public CreateBelegPositionSeriennummerDTO() :
            this("CreateBelegPositionSeriennummer", "CreateBelegPositionSeriennummern", true)
        {
            Seriennummer = string.Empty;
            // Seriennummer was just set empty, so this appends "Seriennummer:=;". The Seriennummer
            // setter does not touch KeyValue, so a value assigned later does not show up there.
            KeyValue = KeyValue + nameof(Seriennummer) + ":=" + Seriennummer + ";";
        }

        public CreateBelegPositionSeriennummerDTO(IDataContainerElement containerelement)
            : base(containerelement)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBelegPositionSeriennummerDTO(string name, string pluralName) : base(name, pluralName, true)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBelegPositionSeriennummerDTO(string name, string pluralName, bool createList) : base(name, pluralName, createList)
        {
            CanPost = true;
            HasTemplate = true;
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Seriennummer
        {
            get { return GetValue<string>(nameof(Seriennummer)); }
            set { this[nameof(Seriennummer)] = value; }
        }
    }
}
