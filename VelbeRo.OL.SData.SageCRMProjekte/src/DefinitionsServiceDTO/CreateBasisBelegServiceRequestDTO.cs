/*
 * Builds the data resource for a create request with header fields, discount groups, an address
 * block and three child collections. Every scalar property reads and writes a value in the
 * inherited keyed store, under a string key equal to its own name. The parameterless and
 * resource-definition constructors run InitializeProperties. It writes default values and seeds
 * each child collection with one element. The container and name constructors skip it and set only
 * the CanPost and HasTemplate flags. The keys passed to SetChild during initialization must match
 * the keys the child properties read back.
 */
using System;
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared;
using VelbeRo.OL.SData.Shared.Attributes;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
	public class CreateBasisBelegServiceRequestDTO : AbstractServiceResourceDto
    {
		#region Private
        /// <summary>
        /// Set only by the one-argument constructor and read only by InitializeProperties. It stays
        /// null for the parameterless constructor, which makes each seeded child get its own empty
        /// definition collection instead.
        /// </summary>
        private ResourceDefinitionCollection _resourceDefinitions;

        /// <summary>
        /// Called only from the two constructors that want defaults, after _resourceDefinitions is
        /// assigned, so the child-seeding branch sees the caller's definitions. It writes a value
        /// under every key it lists.
        /// </summary>
        private void InitializeProperties()
		{
            // These two flags are set here and again in the other two constructors, because those
            // constructors never call this method. Any new constructor has to set them itself.
            CanPost = true;
            HasTemplate = true;

			#region Property.Init

			// Kennzeichen and A0Konto are the properties marked IsMandatory = true and IsNillable
			// = false, so they get fixed non-empty defaults here and a fresh instance already has
			// a value for each of them.
			this.Kennzeichen = "VPA";
			this.Belegdatum = DateTime.Today;
			// The year comes from today's date and is narrowed to Int16. The cast cannot overflow,
			// because DateTime years run from 1 to 9999, well below the Int16 limit of 32767.
			this.Belegjahr = (short)DateTime.Today.Year;
			this.A0Konto = "D100002";

			// Initialize Optional Fields
			this.Liefertermin = DateTime.Today;
			// Lieferwoche starts at 0 rather than null, while the Rabatt number fields start at
			// null. Code that checks whether a field is unset has to treat these two cases
			// differently.
			this.Lieferwoche = 0;
			this.Valutadatum = DateTime.Today;
			// Optional text fields are written as empty strings rather than left unset.
			this.VKVertreter = String.Empty;
			this.Versand = String.Empty;
			this.Referenznummer = String.Empty;
			this.Referenzzeichen = String.Empty;
			// Matchcode is the only optional text field that gets non-empty default text.
			this.Matchcode = "Neuer Beleg - Angebot";
			this.Kopftext = String.Empty;
			this.Fusstext = String.Empty;
			// All nine Rabatt number fields (three each of Rabatt, Rabattbasis and Rabattbetrag)
			// start as null, while the matching Rabatttext fields start as empty strings.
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
			this.VKVerkaufschanceID = null;
			// VKVerkaufschanceInSumme starts as false, not null, even though it is a nullable
			// bool. VKVerkaufschanceID and HatBruttopreise start as null.
			this.VKVerkaufschanceInSumme = false;
			this.A1Anrede = String.Empty;
			this.A1Name1 = String.Empty;
			this.A1Name2 = String.Empty;
			this.A1Zusatz = String.Empty;
			this.A1Strasse = String.Empty;
			this.A1Land = String.Empty;
			this.A1Plz = String.Empty;
			this.A1Ort = String.Empty;
			this.HatBruttopreise = null;
			this.Zahlungskondition = string.Empty;
			#endregion

			#region SetChild

            // Without definitions, each seeded child element gets its own new empty
            // ResourceDefinitionCollection. With definitions, all three elements receive the same
            // instance from the constructor, so a change to that collection is visible to all of
            // them.
            if (_resourceDefinitions == null)
            {
                // Each collection is seeded with exactly one element. The key string here must
                // equal the one the CreateBelegPositionen property uses, or the seeded collection
                // is not the one read back.
                this.SetChild(new CreateBelegPositionenDTO() { new CreateBelegPositionDTO(new ResourceDefinitionCollection()) }, "CreateBelegPositionen");

                this.SetChild(new CreateVKBelegUserFieldsDTO() { new CreateVKBelegUserFieldDTO(new ResourceDefinitionCollection()) }, "CreateVKBelegUserFields");

                this.SetChild(new CreateEKBelegUserFieldsDTO() { new CreateEKBelegUserFieldDTO(new ResourceDefinitionCollection()) }, "CreateEKBelegUserFields");
            }
            else
            {
                this.SetChild(new CreateBelegPositionenDTO() { new CreateBelegPositionDTO(_resourceDefinitions) }, "CreateBelegPositionen");

                this.SetChild(new CreateVKBelegUserFieldsDTO() { new CreateVKBelegUserFieldDTO(_resourceDefinitions) }, "CreateVKBelegUserFields");

                this.SetChild(new CreateEKBelegUserFieldsDTO() { new CreateEKBelegUserFieldDTO(_resourceDefinitions) }, "CreateEKBelegUserFields");
            }

			#endregion

		}
		#endregion
		#region Instantiation
		/// <summary>
		/// Runs the defaults with _resourceDefinitions left null, which takes the branch that gives
		/// every child its own empty definition collection.
		/// </summary>
		public CreateBasisBelegServiceRequestDTO()
		{
            InitializeProperties();
		}

        /// <summary>
        /// The definitions are stored before InitializeProperties runs. Swapping these two lines
        /// would seed the children as if no definitions were given. Passing null gives the same
        /// result as the parameterless constructor.
        /// </summary>
        public CreateBasisBelegServiceRequestDTO(ResourceDefinitionCollection resourceDefinitions)
		{
            _resourceDefinitions = resourceDefinitions;
            InitializeProperties();
		}

		/// <summary>
		/// Create instance from container. The values are not initialized with their defaults.
		/// </summary>
		/// <param name="container">Datacontainer</param>
		public CreateBasisBelegServiceRequestDTO(IDataContainerElement container) : base(container)
		{
            // No child collection is seeded here. The child properties pass GetChild a factory
            // that builds an empty collection instead.
            CanPost = true;
            HasTemplate = true;
		}

		/// <summary>
		/// Like the container constructor, this one skips InitializeProperties, so no defaults or
		/// seeded children are written. The name, pluralName and createList arguments go straight
		/// to the base.
		/// </summary>
		public CreateBasisBelegServiceRequestDTO(string name, string pluralName, bool createList) : base(name, pluralName, createList)
		{
            CanPost = true;
            HasTemplate = true;
		}
		#endregion
		#region Properties
                #region Property.Code
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
		public string Kennzeichen
		{
			// Every scalar property below follows this pattern: the getter reads by a string key
			// and the setter writes through the indexer. Both must use the same key string, or a
			// value that is written is never read back.
			get { return GetValue<string>("Kennzeichen"); }
			set { this["Kennzeichen"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		
		public Int16 Belegjahr
		{
			// Read as Int16 to match the short cast that InitializeProperties uses when it writes
			// the default year.
			get { return GetValue<Int16>("Belegjahr"); }
			set { this["Belegjahr"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = true, IsNillable=true)]
		
		public DateTime Belegdatum
		{
			get { return GetValue<DateTime>("Belegdatum"); }
			set { this["Belegdatum"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]

		public Nullable<DateTime> Valutadatum
		{
			// Being nullable lets a caller clear Valutadatum or Liefertermin with null, even
			// though initialization sets both to today.
			get { return GetValue<Nullable<DateTime>>("Valutadatum"); }
			set { this["Valutadatum"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<DateTime> Liefertermin
		{
			get { return GetValue<Nullable<DateTime>>("Liefertermin"); }
			set { this["Liefertermin"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<int> Lieferwoche
		{
			get { return GetValue<Nullable<int>>("Lieferwoche"); }
			set { this["Lieferwoche"] = value; }
		}

		        [PropertyDefinition(IsMandatory = true, IsNillable = false)]

		public string A0Konto
		{
			get { return GetValue<string>("A0Konto"); }
			set { this["A0Konto"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Bearbeiter
		{
			get { return GetValue<string>("Bearbeiter"); }
			set { this["Bearbeiter"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]

		public string Versand
		{
			get { return GetValue<string>("Versand"); }
			set { this["Versand"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Referenznummer
		{
			get { return GetValue<string>("Referenznummer"); }
			set { this["Referenznummer"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Referenzzeichen
		{
			get { return GetValue<string>("Referenzzeichen"); }
			set { this["Referenzzeichen"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Matchcode
		{
			get { return GetValue<string>("Matchcode"); }
			set { this["Matchcode"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string VKVertreter
		{
			get { return GetValue<string>("VKVertreter"); }
			set { this["VKVertreter"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Kopftext
		{
			get { return GetValue<string>("Kopftext"); }
			set { this["Kopftext"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Fusstext
		{
			get { return GetValue<string>("Fusstext"); }
			set { this["Fusstext"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Kostenstelle
		{
			get { return GetValue<string>("Kostenstelle"); }
			set { this["Kostenstelle"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Kostentraeger
		{
			get { return GetValue<string>("Kostentraeger"); }
			set { this["Kostentraeger"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Lieferbedingung
		{
			get { return GetValue<string>("Lieferbedingung"); }
			set { this["Lieferbedingung"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Sprache
		{
			get { return GetValue<string>("Sprache"); }
			set { this["Sprache"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<Decimal> Rabatt1
		{
			// Rabatt1, Rabattbasis1, Rabatttext1 and Rabattbetrag1 form the first of three
			// parallel groups, repeated with suffixes 2 and 3 under the same key pattern.
			get { return GetValue<Nullable<Decimal>>("Rabatt1"); }
			set { this["Rabatt1"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<Decimal> Rabattbasis1
		{
			get { return GetValue<Nullable<Decimal>>("Rabattbasis1"); }
			set { this["Rabattbasis1"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Rabatttext1
		{
			get { return GetValue<string>("Rabatttext1"); }
			set { this["Rabatttext1"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]

		public Nullable<Decimal> Rabattbetrag1
		{
			get { return GetValue<Nullable<Decimal>>("Rabattbetrag1"); }
			set { this["Rabattbetrag1"] = value; }
		}


		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<Decimal> Rabatt2
		{
			get { return GetValue<Nullable<Decimal>>("Rabatt2"); }
			set { this["Rabatt2"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<Decimal> Rabattbasis2
		{
			get { return GetValue<Nullable<Decimal>>("Rabattbasis2"); }
			set { this["Rabattbasis2"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Rabatttext2
		{
			get { return GetValue<string>("Rabatttext2"); }
			set { this["Rabatttext2"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]

		public Nullable<Decimal> Rabattbetrag2
		{
			get { return GetValue<Nullable<Decimal>>("Rabattbetrag2"); }
			set { this["Rabattbetrag2"] = value; }
		}


		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<Decimal> Rabatt3
		{
			get { return GetValue<Nullable<Decimal>>("Rabatt3"); }
			set { this["Rabatt3"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public Nullable<Decimal> Rabattbasis3
		{
			get { return GetValue<Nullable<Decimal>>("Rabattbasis3"); }
			set { this["Rabattbasis3"] = value; }
		}

		
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]
		public string Rabatttext3
		{
			get { return GetValue<string>("Rabatttext3"); }
			set { this["Rabatttext3"] = value; }
		}

    
                        [PropertyDefinition(IsMandatory = false, IsNillable=true)]

		public Nullable<Decimal> Rabattbetrag3
		{
			get { return GetValue<Nullable<Decimal>>("Rabattbetrag3"); }
			set { this["Rabattbetrag3"] = value; }
		}
        
        #endregion
        #region Property.Data
        
                #region Property.Child
        /// <summary>
        /// ResourceName names the single element type, while the storage key is the plural
        /// collection name. The getter and setter keys must match the key used in
        /// InitializeProperties.
        /// </summary>
        [PropertyDefinition(Relationship = Relationship.ManyToOne, IsNillable = false, IsMandatory = true, IsCollection = true, ResourceName="CreateBelegPosition")]
        public CreateBelegPositionenDTO CreateBelegPositionen
        {
            get
            {
                // The factory builds an empty collection, unlike the two defaulting constructors,
                // which seed one element.
                return GetChild<CreateBelegPositionenDTO>("CreateBelegPositionen", () => new CreateBelegPositionenDTO());
                
            }
            set { SetChild<CreateBelegPositionenDTO>(value, "CreateBelegPositionen"); }
        }
        #endregion
		
		        #region Property.Optional.Code
        /// <summary>
        /// VKVerkaufschance, VKVerkaufschanceID and VKVerkaufschanceInSumme are separate stored
        /// values, and nothing here keeps them consistent with each other.
        /// </summary>
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
		public string VKVerkaufschance
		{
			get { return GetValue<string>("VKVerkaufschance"); }
			set { this["VKVerkaufschance"] = value; }
		}
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
		public Nullable<int> VKVerkaufschanceID
		{
			get { return GetValue<Nullable<int>>("VKVerkaufschanceID"); }
			set { this["VKVerkaufschanceID"] = value; }
		}
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
		public Nullable<bool> VKVerkaufschanceInSumme
		{
            get { return GetValue<Nullable<bool>>("VKVerkaufschanceInSumme"); }
            set { this["VKVerkaufschanceInSumme"] = value; }
		}
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
		public string Zahlungskondition
		{
			get { return GetValue<string>("Zahlungskondition"); }
			set { this["Zahlungskondition"] = value; }
		}
		#endregion
		#region Property.Optional.Address_A1
        /// <summary>
        /// The A1 fields are all optional and start as empty strings. HatBruttopreise is kept in
        /// the same region but starts as null.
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
	    public Nullable<bool> HatBruttopreise
		{
			get { return GetValue<Nullable<bool>>("HatBruttopreise"); }
			set { this["HatBruttopreise"] = value; }
		}
		#endregion
		#region Property.Optional.Child
        /// <summary>
        /// Follows the same key rule as CreateBelegPositionen: this string must match the key used
        /// when InitializeProperties seeds the collection.
        /// </summary>
        [PropertyDefinition(Relationship = Relationship.ManyToOne, IsNillable = false, IsMandatory = true, IsCollection = true, ResourceName = "CreateVKBelegUserField")]
        public CreateVKBelegUserFieldsDTO CreateVKBelegUserFields
        {
            get
            {
                return GetChild<CreateVKBelegUserFieldsDTO>("CreateVKBelegUserFields", () => new CreateVKBelegUserFieldsDTO());
            }
            set { SetChild<CreateVKBelegUserFieldsDTO>(value, "CreateVKBelegUserFields"); }
        }
        #endregion
        #region Property.Optional.Child
        /// <summary>
        /// Stored under its own key, separate from CreateVKBelegUserFields, so the two user-field
        /// sets never share a collection.
        /// </summary>
        [PropertyDefinition(Relationship = Relationship.ManyToOne, IsNillable = false, IsMandatory = true, IsCollection = true, ResourceName = "CreateEKBelegUserField")]
        public CreateEKBelegUserFieldsDTO CreateEKBelegUserFields
        {
            get
            {
                return GetChild<CreateEKBelegUserFieldsDTO>("CreateEKBelegUserFields", () => new CreateEKBelegUserFieldsDTO());
            }
            set { SetChild<CreateEKBelegUserFieldsDTO>(value, "CreateEKBelegUserFields"); }
        }
        #endregion
        #endregion
		#endregion
	
	}
}
