/*
 * Defines one position of a Beleg to be created: article, variant handle, type, quantities,
 * prices, discounts, texts, dates and accounting fields, each stored in the container under its
 * property name. The two constructors without a name or container seed every field through
 * InitializeProperties. That method also attaches a VK and an EK user-field child, each a set with
 * exactly one entry. When a non-empty ResourceDefinitionCollection was passed in, both entries
 * receive it and take their default values from it; otherwise they get an empty collection. The
 * remaining constructors only set the capability flags.
 */
using System;
using System.Linq;
using System.Web;

using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBelegPositionDTO : AbstractServiceResourceDTO
    {
        /// <summary>
        /// Read only by InitializeProperties. It is null when the parameterless constructor is
        /// used, which sends the method into the empty-collection branch.
        /// </summary>
        private ResourceDefinitionCollection _resourceDefinitions;

        public CreateBelegPositionDTO() : base("CreateBelegPosition", "CreateBelegPositionen", true)
        {
            InitializeProperties();
        }

        public CreateBelegPositionDTO(ResourceDefinitionCollection ResourceDefinitions)
            : base("CreateBelegPosition", "CreateBelegPositionen", true)
        {
            // Must be assigned before InitializeProperties runs, because that method chooses its
            // branch from this field.
            _resourceDefinitions = ResourceDefinitions;
            InitializeProperties();
        }

        /// <summary>
        /// Assigns a value to every scalar property, then attaches the VK and EK user-field
        /// children under fixed child names. Only the first two constructors call it, so objects
        /// built from a container or a name get neither these defaults nor the children here.
        /// </summary>
        private void InitializeProperties()
        {
            Artikelnummer = string.Empty;
            AuspraegungsHandle = 0;
            Positionstyp = 1;
            Menge = 0;
            MengeBasis = 0;
            IstEinzelpreisManuell = false;
            Einzelpreis = decimal.Zero;
            IstRabattManuell = false;
            // Rabatt and RabattBetrag start as null rather than zero, and both are declared
            // nillable.
            Rabatt = null;
            RabattBetrag = null;
            Bezeichnung1 = string.Empty;
            Bezeichnung2 = string.Empty;
            Dimensionstext = string.Empty;
            Langtext = string.Empty;
            // DateTime.Today is the local date with a 00:00 time, taken when the object is built,
            // so objects built on different days get different defaults.
            Liefertermin = DateTime.Today;
            Lieferwoche = null;
            Sachkonto = string.Empty;
            Kostenstelle = string.Empty;
            Kostentraeger = string.Empty;
            Matchcode = string.Empty;

            // A null or empty collection takes this branch and hands each entry a new empty
            // collection. Those entry constructors then fail their Any() check and write no
            // fields.
            if (_resourceDefinitions == null || !_resourceDefinitions.Any() )
            {
                var createVKBelegPositionUserFields = new CreateVKBelegPositionUserFieldsDTO();
                // The set starts with exactly one entry, so a new position carries one VK
                // user-field record.
                createVKBelegPositionUserFields.Add(new CreateVKBelegPositionUserFieldDTO(new ResourceDefinitionCollection()));
                
                // Stored under the same child name that the CreateVKBelegPositionUserFields getter
                // and setter use, so the property sees this set.
                SetChild(createVKBelegPositionUserFields, "CreateVKBelegPositionUserFields");

                var createEKBelegPositionUserFields = new CreateEKBelegPositionUserFieldsDTO();
                createEKBelegPositionUserFields.Add(new CreateEKBelegPositionUserFieldDTO(new ResourceDefinitionCollection()));
                
                SetChild(createEKBelegPositionUserFields, "CreateEKBelegPositionUserFields");

            }
            else
            {
                var createVKBelegPositionUserFields = new CreateVKBelegPositionUserFieldsDTO();
                // Both entries get the same collection, and each looks up its own resource name in
                // it to find its defaults.
                createVKBelegPositionUserFields.Add(new CreateVKBelegPositionUserFieldDTO(_resourceDefinitions));
                
                SetChild(createVKBelegPositionUserFields, "CreateVKBelegPositionUserFields");

                var createEKBelegPositionUserFields = new CreateEKBelegPositionUserFieldsDTO();
                createEKBelegPositionUserFields.Add(new CreateEKBelegPositionUserFieldDTO(_resourceDefinitions));
                
                SetChild(createEKBelegPositionUserFields, "CreateEKBelegPositionUserFields");
            }
        }

        /// <summary>
        /// Wraps an existing container without calling InitializeProperties, so no defaults are
        /// written and no user-field children are attached.
        /// </summary>
        public CreateBelegPositionDTO(Sagede.Core.Data.IDataContainerElement DataContainer) : base(DataContainer)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBelegPositionDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            CanPost = true;
            HasTemplate = true;
        }

        public CreateBelegPositionDTO(string name, string pluralName, bool createList)
            : base(name, pluralName, createList)
        {
            CanPost = true;
            HasTemplate = true;
        }

        /// <summary>
        /// Artikelnummer, AuspraegungsHandle and Positionstyp are the mandatory scalar fields, and
        /// every other scalar field below is optional.
        /// </summary>
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Artikelnummer
        {
            get { return GetValue<string>("Artikelnummer"); }
            set { this["Artikelnummer"] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public int AuspraegungsHandle
        {
            get { return GetValue<int>("AuspraegungsHandle"); }
            set { this["AuspraegungsHandle"] = value; }
        }

        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public short Positionstyp
        {
            get { return GetValue<short>("Positionstyp"); }
            set { this["Positionstyp"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Matchcode
        {
            get { return GetValue<string>("Matchcode"); }
            set { this["Matchcode"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Bezeichnung1
        {
            get { return GetValue<string>("Bezeichnung1"); }
            set { this["Bezeichnung1"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Bezeichnung2
        {
            get { return GetValue<string>("Bezeichnung2"); }
            set { this["Bezeichnung2"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Langtext
        {
            get { return GetValue<string>("Langtext"); }
            set { this["Langtext"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Dimensionstext
        {
            get { return GetValue<string>("Dimensionstext"); }
            set { this["Dimensionstext"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public bool IstEinzelpreisManuell
        {
            get { return GetValue<bool>("IstEinzelpreisManuell"); }
            set { this["IstEinzelpreisManuell"] = value; }
        }
        /// <summary>
        /// Einzelpreis is nillable, but InitializeProperties sets it to decimal.Zero, not null.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Einzelpreis
        {
            get { return GetValue<decimal?>("Einzelpreis"); }
            set { this["Einzelpreis"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public bool IstRabattManuell
        {
            get { return GetValue<bool>("IstRabattManuell"); }
            set { this["IstRabattManuell"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabatt
        {
            get { return GetValue<decimal?>("Rabatt"); }
            set { this["Rabatt"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? RabattBetrag
        {
            get { return GetValue<decimal?>("RabattBetrag"); }
            set { this["RabattBetrag"] = value; }
        }
        /// <summary>
        /// Menge and MengeBasis are nullable but start at zero.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Menge
        {
            get { return GetValue<decimal?>("Menge"); }
            set { this["Menge"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? MengeBasis
        {
            get { return GetValue<decimal?>("MengeBasis"); }
            set { this["MengeBasis"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public DateTime? Liefertermin
        {
            get { return GetValue<DateTime?>("Liefertermin"); }
            set { this["Liefertermin"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public int? Lieferwoche
        {
            get { return GetValue<int?>("Lieferwoche"); }
            set { this["Lieferwoche"] = value; }
        }
        /// <summary>
        /// Kostenstelle, Kostentraeger and Sachkonto are nillable yet default to empty strings.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Kostenstelle
        {
            get { return GetValue<string>("Kostenstelle"); }
            set { this["Kostenstelle"] = value; }
        }
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Kostentraeger
        {
            get { return GetValue<string>("Kostentraeger"); }
            set { this["Kostentraeger"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Sachkonto
        {
            get { return GetValue<string>("Sachkonto"); }
            set { this["Sachkonto"] = value; }
        }

        /// <summary>
        /// Mandatory one-to-many child. The getter passes GetChildEx a factory that returns an
        /// empty CreateVKBelegPositionUserFieldsDTO.
        /// </summary>
        [PropertyDefinition(IsMandatory = true, IsNillable = false, ResourceName = "CreateVKBelegPositionUserField", Relationship = Relationship.OneToMany, IsCollection = true)]
        public CreateVKBelegPositionUserFieldsDTO CreateVKBelegPositionUserFields
        {
            get { return GetChildEx<CreateVKBelegPositionUserFieldsDTO>("CreateVKBelegPositionUserFields", () => { return new CreateVKBelegPositionUserFieldsDTO(); }); }
            set { SetChild(value, "CreateVKBelegPositionUserFields"); }
        }

        /// <summary>
        /// Mirrors the VK collection above for EK user fields, under its own child name and with
        /// its own empty-set factory.
        /// </summary>
        [PropertyDefinition(IsMandatory = true, IsNillable = false, ResourceName = "CreateEKBelegPositionUserField", Relationship = Relationship.OneToMany, IsCollection = true)]
        public CreateEKBelegPositionUserFieldsDTO CreateEKBelegPositionUserFields
        {
            get { return GetChildEx<CreateEKBelegPositionUserFieldsDTO>("CreateEKBelegPositionUserFields", () => { return new CreateEKBelegPositionUserFieldsDTO(); }); }
            set { SetChild(value, "CreateEKBelegPositionUserFields"); }
        }

    }
}
