/*
 * Describes Charge entries of a Beleg position: each CreateBelegPositionChargeDTO holds a Charge
 * string and a Menge, and CreateBelegPositionChargenDTO is a typed set of them. The parameterless
 * constructor chains to the three-argument one to get CanPost and HasTemplate, then seeds the
 * defaults and extends KeyValue.
 */
using System.Web;

using Sagede.Core.Data;

using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.Attributes;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBelegPositionChargenDTO : DataContainerSet<CreateBelegPositionChargeDTO>
    {
        public CreateBelegPositionChargenDTO() : base() { }
    }

    public class CreateBelegPositionChargeDTO : AbstractServiceResourceDTO
    {
        /// <summary>
        /// Chaining through this(...) runs the three-argument constructor first, so the flags are
        /// set before the defaults below are assigned.
        /// </summary>
        public CreateBelegPositionChargeDTO() :
            this("CreateBelegPositionCharge", "CreateBelegPositionChargen", true)
        {
            Charge = string.Empty;
            // Charge was just set to the empty string, so this appends "Charge:=;". Menge is
            // assigned afterwards and is not part of the key.
            KeyValue = KeyValue + nameof(Charge) + ":=" + Charge + ";";
            Menge = 0;
        }

        public CreateBelegPositionChargeDTO(IDataContainerElement containerelement)
            : base(containerelement)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBelegPositionChargeDTO(string name, string pluralName) : base(name, pluralName, true)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBelegPositionChargeDTO(string name, string pluralName, bool createList) : base(name, pluralName, createList)
        {
            CanPost = true;
            HasTemplate = true;
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Charge
        {
            get { return GetValue<string>(nameof(Charge)); }
            set { this[nameof(Charge)] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public decimal Menge
        {
            get { return GetValue<decimal>(nameof(Menge)); }
            set { this[nameof(Menge)] = value; }
        }
    }
}
