/*
 * Defines the request payload for the document-creation service as a keyed value container. Each
 * property reads and writes an entry under its own name, and attributes declare whether it is
 * mandatory, nillable or length-limited. Two constructors fill defaults for every header field and
 * seed three child collections (positions, VK user fields and EK user fields) with one element
 * each. The other two constructors only set CanPost and HasTemplate and leave values to the
 * supplied container or to later assignment. The definitions handed to the seeded child elements
 * come from the stored ResourceDefinitionCollection.
 */
using System;
using Sagede.Core.Data;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsServiceDTO
{
    public class CreateBasisBelegServiceRequestDTO : AbstractServiceResourceDTO
    {
        /// <summary>
        /// Only InitializeProperties reads this field, to choose which definitions the seeded child
        /// elements receive. It stays null when the parameterless constructor is used.
        /// </summary>
        private ResourceDefinitionCollection _resourceDefinitions;
        
        public CreateBasisBelegServiceRequestDTO()
        {
            // With no definitions stored, each seeded child element gets its own new, empty
            // ResourceDefinitionCollection.
            this.InitializeProperties();
        }

        public CreateBasisBelegServiceRequestDTO(ResourceDefinitionCollection ResourceDefinitions)
        {
            // This assignment must come before InitializeProperties, which tests the field. Moving
            // it after would send every instance down the null branch and ignore the given
            // definitions. A null argument behaves the same as the parameterless constructor.
            _resourceDefinitions = ResourceDefinitions;
            this.InitializeProperties();
        }

        /// <summary>
        /// Writes defaults through the same property setters that callers use, so each default
        /// becomes a container entry under the property's name. It then attaches the three seeded
        /// child collections under the keys their getters read.
        /// </summary>
        private void InitializeProperties()
        {
            this.CanPost = true;
            this.HasTemplate = true;
            // Kennzeichen and A0Konto are declared mandatory and not nillable, so they get
            // non-empty defaults here instead of String.Empty.
            this.Kennzeichen = "VPA";
            // Belegdatum, Valutadatum and Liefertermin each read DateTime.Today, which has a zero
            // time part. Belegjahr takes that day's year cast to short, which always fits because
            // DateTime years run from 1 to 9999.
            this.Belegdatum = DateTime.Today;
            this.Belegjahr = (short)( DateTime.Today.Year );
            this.A0Konto = "D100002";
            this.Valutadatum = DateTime.Today;
            this.Liefertermin = DateTime.Today;
            // Lieferwoche starts at 0 rather than null, so a reader gets 0 until a caller sets it.
            this.Lieferwoche = 0;
            // Text fields default to String.Empty and numeric fields to null. An unset text
            // therefore reads as empty, while an unset amount reads as null.
            this.VKVertreter = String.Empty;
            this.Versand = String.Empty;
            this.Referenznummer = String.Empty;
            this.Referenzzeichen = String.Empty;
            this.Matchcode = "Neuer Beleg - Angebot";
            this.Kopftext = String.Empty;
            this.Fusstext = String.Empty;
            // All three discount groups start unset: rates, bases and amounts are null, and their
            // texts are empty.
            this.Rabatt1 = null;
            this.Rabatt2 = null;
            this.Rabatt3 = null;
            this.Rabattbasis1 = null;
            this.Rabattbasis2 = null;
            this.Rabattbasis3 = null;
            this.Rabattbetrag1 = null;
            this.Rabattbetrag2 = null;
            this.Rabattbetrag3 = null;
            this.Rabatttext1 = String.Empty;
            this.Rabatttext2 = String.Empty;
            this.Rabatttext3 = String.Empty;
            this.Kostenstelle = String.Empty;
            this.Kostentraeger = String.Empty;
            this.Sprache = String.Empty;
            this.Lieferbedingung = String.Empty;
            this.Bearbeiter = String.Empty;
            this.VKVerkaufschance = String.Empty;
            // The ID is left null, but VKVerkaufschanceInSumme is set to an explicit false, so a
            // reader sees false for it, not null.
            this.VKVerkaufschanceID = null;
            this.VKVerkaufschanceInSumme = false;
            this.A1Anrede = String.Empty;
            this.A1Name1 = String.Empty;
            this.A1Name2 = String.Empty;
            this.A1Zusatz = String.Empty;
            this.A1Strasse = String.Empty;
            this.A1Land = String.Empty;
            this.A1Plz = String.Empty;
            this.A1Ort = String.Empty;
            // HatBruttopreise stays null, unlike VKVerkaufschanceInSumme, even though both are
            // nullable booleans.
            this.HatBruttopreise = null;
            this.Zahlungskondition = String.Empty;
            // Besteuerungsart gets -1 instead of null, so an untouched request carries -1 for this
            // field.
            this.Besteuerungsart = (short)-1;
            this.EuUstId = String.Empty;
            this.EULand = String.Empty;

            // Both branches seed each of the three child collections with exactly one element.
            // They differ only in which ResourceDefinitionCollection those elements receive.
            if (_resourceDefinitions == null)
            {
                // Each element here gets its own freshly created empty collection, so the three
                // elements share no definition object.
                CreateBelegPositionenDTO i_CreateBelegPositionenDTO = new CreateBelegPositionenDTO() { new CreateBelegPositionDTO(new ResourceDefinitionCollection()) };
                this.SetChild(i_CreateBelegPositionenDTO, "CreateBelegPositionen");
                CreateVKBelegUserFieldsDTO i_CreateVKBelegUserFieldsDTO = new CreateVKBelegUserFieldsDTO() { new CreateVKBelegUserFieldDTO(new ResourceDefinitionCollection()) };
                this.SetChild(i_CreateVKBelegUserFieldsDTO, "CreateVKBelegUserFields");
                CreateEKBelegUserFieldsDTO i_CreateEKBelegUserFieldsDTO = new CreateEKBelegUserFieldsDTO() { new CreateEKBelegUserFieldDTO(new ResourceDefinitionCollection()) };
                this.SetChild(i_CreateEKBelegUserFieldsDTO, "CreateEKBelegUserFields");
            }
            else
            {
                // Here all three elements receive the same stored collection instance, so they
                // share one definition object.
                CreateBelegPositionenDTO i_CreateBelegPositionenDTO = new CreateBelegPositionenDTO() { new CreateBelegPositionDTO(_resourceDefinitions) };
                this.SetChild(i_CreateBelegPositionenDTO, "CreateBelegPositionen");
                CreateVKBelegUserFieldsDTO i_CreateVKBelegUserFieldsDTO = new CreateVKBelegUserFieldsDTO() { new CreateVKBelegUserFieldDTO(_resourceDefinitions) };
                this.SetChild(i_CreateVKBelegUserFieldsDTO, "CreateVKBelegUserFields");
                CreateEKBelegUserFieldsDTO i_CreateEKBelegUserFieldsDTO = new CreateEKBelegUserFieldsDTO() { new CreateEKBelegUserFieldDTO(_resourceDefinitions) };
                this.SetChild(i_CreateEKBelegUserFieldsDTO, "CreateEKBelegUserFields");
            }
                       
        }

        /// <summary>
        /// Wraps an existing container. InitializeProperties is not called, so no defaults are
        /// written and no child collections are seeded, and properties return whatever the
        /// container already holds.
        /// </summary>
        public CreateBasisBelegServiceRequestDTO(IDataContainerElement container)
            : base(container) 
		{
            this.CanPost = true;
            this.HasTemplate = true;
        }

        /// <summary>
        /// Passes name, plural name and list flag straight to the base type. Like the container
        /// constructor, it skips InitializeProperties, so no defaults or children exist until
        /// assigned.
        /// </summary>
        public CreateBasisBelegServiceRequestDTO(string name, string pluralName, bool createList)
            : base(name, pluralName, createList) 
		{
            this.CanPost = true;
            this.HasTemplate = true;
        }

        /// <summary>
        /// Every scalar property follows one pattern: the getter calls GetValue&lt;T&gt; and the
        /// setter writes the indexer, both with a key literal equal to the property name. Changing
        /// the key in only one accessor would make the getter and setter use different entries.
        /// </summary>
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Kennzeichen
        {
            get { return GetValue<string>("Kennzeichen"); }
            set { this["Kennzeichen"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public short Belegjahr
        {
            get { return GetValue<short>("Belegjahr"); }
            set { this["Belegjahr"] = value; }
        }

        /// <summary>
        /// Belegdatum is one of three mandatory scalar fields, along with Kennzeichen and A0Konto.
        /// Only the two-argument and parameterless constructors give it a value.
        /// </summary>
        [PropertyDefinition(IsMandatory = true, IsNillable = true)]
        public DateTime Belegdatum
        {
            get { return GetValue<DateTime>("Belegdatum"); }
            set { this["Belegdatum"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public DateTime? Valutadatum
        {
            get { return GetValue<DateTime?>("Valutadatum"); }
            set { this["Valutadatum"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public DateTime? Liefertermin
        {
            get { return GetValue<DateTime?>("Liefertermin"); }
            set { this["Liefertermin"] = value; }
        }

        /// <summary>
        /// This is an int? while the year field is a short, so the two use different numeric types.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public int? Lieferwoche
        {
            get { return GetValue<int?>("Lieferwoche"); }
            set { this["Lieferwoche"] = value; }
        }

        /// <summary>
        /// This mandatory account field defaults to a fixed value in InitializeProperties, so a
        /// request built by the default constructor always carries one.
        /// </summary>
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string A0Konto
        {
            get { return GetValue<string>("A0Konto"); }
            set { this["A0Konto"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Bearbeiter
        {
            get { return GetValue<string>("Bearbeiter"); }
            set { this["Bearbeiter"] = value; }
        }
        
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Versand
        {
            get { return GetValue<string>("Versand"); }
            set { this["Versand"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Referenznummer
        {
            get { return GetValue<string>("Referenznummer"); }
            set { this["Referenznummer"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Referenzzeichen
        {
            get { return GetValue<string>("Referenzzeichen"); }
            set { this["Referenzzeichen"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Matchcode
        {
            get { return GetValue<string>("Matchcode"); }
            set { this["Matchcode"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string VKVertreter
        {
            get { return GetValue<string>("VKVertreter"); }
            set { this["VKVertreter"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Kopftext
        {
            get { return GetValue<string>("Kopftext"); }
            set { this["Kopftext"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Fusstext
        {
            get { return GetValue<string>("Fusstext"); }
            set { this["Fusstext"] = value; }
        }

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
        public string Lieferbedingung
        {
            get { return GetValue<string>("Lieferbedingung"); }
            set { this["Lieferbedingung"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Sprache
        {
            get { return GetValue<string>("Sprache"); }
            set { this["Sprache"] = value; }
        }

        /// <summary>
        /// Discounts come in three numbered groups, each with a rate, a base, a text and an amount.
        /// All twelve members are optional and nillable, and nothing in this type ties them
        /// together or computes one from another.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabatt1
        {
            get { return GetValue<decimal?>("Rabatt1"); }
            set { this["Rabatt1"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabattbasis1
        {
            get { return GetValue<decimal?>("Rabattbasis1"); }
            set { this["Rabattbasis1"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Rabatttext1
        {
            get { return GetValue<string>("Rabatttext1"); }
            set { this["Rabatttext1"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabattbetrag1
        {
            get { return GetValue<decimal?>("Rabattbetrag1"); }
            set { this["Rabattbetrag1"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabatt2
        {
            get { return GetValue<decimal?>("Rabatt2"); }
            set { this["Rabatt2"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabattbasis2
        {
            get { return GetValue<decimal?>("Rabattbasis2"); }
            set { this["Rabattbasis2"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Rabatttext2
        {
            get { return GetValue<string>("Rabatttext2"); }
            set { this["Rabatttext2"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabattbetrag2
        {
            get { return GetValue<decimal?>("Rabattbetrag2"); }
            set { this["Rabattbetrag2"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabatt3
        {
            get { return GetValue<decimal?>("Rabatt3"); }
            set { this["Rabatt3"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabattbasis3
        {
            get { return GetValue<decimal?>("Rabattbasis3"); }
            set { this["Rabattbasis3"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Rabatttext3
        {
            get { return GetValue<string>("Rabatttext3"); }
            set { this["Rabatttext3"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabattbetrag3
        {
            get { return GetValue<decimal?>("Rabattbetrag3"); }
            set { this["Rabattbetrag3"] = value; }
        }

        /// <summary>
        /// This mandatory, non-nillable collection holds elements of the CreateBelegPosition
        /// resource. The getter passes GetChildEx a factory that builds an empty set. The setter
        /// replaces the child under the same key that InitializeProperties uses.
        /// </summary>
        [PropertyDefinition(Relationship = Sagede.Shared.SData.Schema.Relationship.Children, IsCollection = true, IsMandatory = true, IsNillable = false, ResourceName = "CreateBelegPosition")]
        public CreateBelegPositionenDTO CreateBelegPositionen
        {
            get { return this.GetChildEx<CreateBelegPositionenDTO>("CreateBelegPositionen", () =>
            new CreateBelegPositionenDTO()); }
            set { this.SetChild(value, "CreateBelegPositionen"); }
        }

        /// <summary>
        /// The sales opportunity appears as optional text and as an optional nullable integer ID,
        /// with no link between the two here.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string VKVerkaufschance
        {
            get { return GetValue<string>("VKVerkaufschance"); }
            set { this["VKVerkaufschance"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public int? VKVerkaufschanceID
        {
            get { return GetValue<int?>("VKVerkaufschanceID"); }
            set { this["VKVerkaufschanceID"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public bool? VKVerkaufschanceInSumme
        {
            get { return GetValue<bool?>("VKVerkaufschanceInSumme"); }
            set { this["VKVerkaufschanceInSumme"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Zahlungskondition
        {
            get { return GetValue<string>("Zahlungskondition"); }
            set { this["Zahlungskondition"] = value; }
        }

        /// <summary>
        /// The eight A1 fields are optional texts, and InitializeProperties sets each of them to
        /// String.Empty.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Anrede
        {
            get { return GetValue<string>("A1Anrede"); }
            set { this["A1Anrede"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Name1
        {
            get { return GetValue<string>("A1Name1"); }
            set { this["A1Name1"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Name2
        {
            get { return GetValue<string>("A1Name2"); }
            set { this["A1Name2"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Zusatz
        {
            get { return GetValue<string>("A1Zusatz"); }
            set { this["A1Zusatz"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Strasse
        {
            get { return GetValue<string>("A1Strasse"); }
            set { this["A1Strasse"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Land
        {
            get { return GetValue<string>("A1Land"); }
            set { this["A1Land"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Plz
        {
            get { return GetValue<string>("A1Plz"); }
            set { this["A1Plz"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string A1Ort
        {
            get { return GetValue<string>("A1Ort"); }
            set { this["A1Ort"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public bool? HatBruttopreise
        {
            get { return GetValue<bool?>("HatBruttopreise"); }
            set { this["HatBruttopreise"] = value; }
        }

        /// <summary>
        /// SetMaxLength caps EULand at 2 characters and EuUstId at 15 in the declared schema. The
        /// setters here do not check length themselves.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true, SetMaxLength=2)]
        public string EULand
        {
            get { return GetValue<string>("EULand"); }
            set { this["EULand"] = value; }
        }

        [PropertyDefinition(IsMandatory = false, IsNillable = true, SetMaxLength = 15)]
        public string EuUstId
        {
            get { return GetValue<string>("EuUstId"); }
            set { this["EuUstId"] = value; }
        }

        /// <summary>
        /// The type is nullable, but InitializeProperties gives it -1, so only container-based or
        /// named construction leaves it unset.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public short? Besteuerungsart
        {
            get { return GetValue<short?>("Besteuerungsart"); }
            set { this["Besteuerungsart"] = value; }
        }
       
        /// <summary>
        /// Same pattern as CreateBelegPositionen, for elements of the CreateVKBelegUserField
        /// resource, stored under its own key.
        /// </summary>
        [PropertyDefinition(Relationship = Sagede.Shared.SData.Schema.Relationship.Children, IsCollection = true, IsMandatory = true, IsNillable = false, ResourceName = "CreateVKBelegUserField")]
        public CreateVKBelegUserFieldsDTO CreateVKBelegUserFields
        {
            get
            {
                return this.GetChildEx<CreateVKBelegUserFieldsDTO>("CreateVKBelegUserFields", () =>
                new CreateVKBelegUserFieldsDTO());
            }
            set { this.SetChild(value, "CreateVKBelegUserFields"); }
        }

        /// <summary>
        /// Same pattern again for CreateEKBelegUserField elements. All three child collections are
        /// declared mandatory and not nillable.
        /// </summary>
        [PropertyDefinition(Relationship = Sagede.Shared.SData.Schema.Relationship.Children, IsCollection = true, IsMandatory = true, IsNillable = false, ResourceName = "CreateEKBelegUserField")]
        public CreateEKBelegUserFieldsDTO CreateEKBelegUserFields
        {
            get {
                return this.GetChildEx<CreateEKBelegUserFieldsDTO>("CreateEKBelegUserFields", () => 
            new CreateEKBelegUserFieldsDTO()); 
            }
            set { this.SetChild(value, "CreateEKBelegUserFields"); }
         }   
    }
}
