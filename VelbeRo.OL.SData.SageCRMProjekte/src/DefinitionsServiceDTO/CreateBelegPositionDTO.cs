namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    using System;
    using System.Linq;
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.Attributes;

    /// <summary>
    /// Resourcenklasse für die Servicedefinition "CreateBelegPosition". 
    ///
    ///
    /// </summary>
    public class CreateBelegPositionDTO : AbstractServiceResourceDto
    {
        #region Private-Felder

        /// <summary>
        /// Defintiion der Resource, kann null sein
        /// </summary>
        private readonly ResourceDefinitionCollection _resourceDefinitions;

        #endregion

        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionDTO"/>.
        /// </summary>
        public CreateBelegPositionDTO()
            : base("CreateBelegPosition", "CreateBelegPositionen", true)
        {
            // The parameterless constructor leaves the resource definitions null, so the user
            // field children are built in their empty placeholder form.
            InitializeProperties();
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionDTO"/>.
        /// </summary>
		/// <param name="resourceDefinitions">Mögliche Defintion der Resource</param>
		public CreateBelegPositionDTO(ResourceDefinitionCollection resourceDefinitions)
            : base("CreateBelegPosition", "CreateBelegPositionen", true)
		{
			// Stored before InitializeProperties runs, because that method decides from this field
			// which form of user field children to build.
			this._resourceDefinitions = resourceDefinitions;

			// Unlike the name-based constructors, neither this nor the parameterless constructor
			// sets CanPost or HasTemplate here; they keep whatever the base constructor sets.
			InitializeProperties();
		}

		/// <summary>
		/// Initialisiert alle Properies.
		/// </summary>
		private void InitializeProperties()
		{
            // Every property gets a value up front, so the template sent to clients lists all
            // fields, including the mandatory Artikelnummer, AuspraegungsHandle and Positionstyp.
            this.Artikelnummer = string.Empty;
this.AuspraegungsHandle = 0;
// Positionstyp starts at 1, not 0; the short property takes the int literal through implicit
// constant conversion.
this.Positionstyp = 1;
this.Menge = (decimal)0;
this.MengeBasis = (decimal)0;
this.IstEinzelpreisManuell = false;
// Einzelpreis is nullable but starts at 0, while Rabatt and RabattBetrag start as null.
this.Einzelpreis = (decimal)0;
this.IstRabattManuell = false;
this.Rabatt = (decimal?)null;
this.RabattBetrag = (decimal?)null;
this.Bezeichnung1 = string.Empty;
this.Bezeichnung2 = string.Empty;
this.Dimensionstext = string.Empty;
this.Langtext = string.Empty;
// Liefertermin takes the server's local date at construction time, so two instances made on either
// side of midnight differ.
this.Liefertermin = DateTime.Today;
this.Lieferwoche = (int?)null;
this.Sachkonto = string.Empty;
this.Kostenstelle = string.Empty;
this.Kostentraeger = string.Empty;
this.Matchcode = string.Empty;

			// With no definitions, or an empty collection, each user field collection still gets
			// one element built from an empty definition collection, so the child is never an
			// empty list.
			if (_resourceDefinitions == null || !_resourceDefinitions.Any())
			{
            	// Kindresource, wird als 'echte' Resource benutzt über <<<Prefix>>>service/CreateBelegPosition>>>Childresouce>>>
				var emptyVkUserFields = new CreateVKBelegPositionUserFieldsDTO();
				// An empty ResourceDefinitionCollection makes the child constructor return before
				// copying any default values.
				emptyVkUserFields.Add(new CreateVKBelegPositionUserFieldDTO(new ResourceDefinitionCollection()));
				this.SetChild(emptyVkUserFields, "CreateVKBelegPositionUserFields");
            	// Kindresource, wird als 'echte' Resource benutzt über <<<Prefix>>>service/CreateBelegPosition>>>Childresouce>>>
				var emptyEkUserFields = new CreateEKBelegPositionUserFieldsDTO();
				emptyEkUserFields.Add(new CreateEKBelegPositionUserFieldDTO(new ResourceDefinitionCollection()));
				this.SetChild(emptyEkUserFields, "CreateEKBelegPositionUserFields");
				// The early return keeps the children below from being set a second time under the
				// same names.
				return;
			}
			// With definitions present, each child element takes the default values of the
			// matching named definition.
			var vkUserFields = new CreateVKBelegPositionUserFieldsDTO();
			vkUserFields.Add(new CreateVKBelegPositionUserFieldDTO(_resourceDefinitions));
			this.SetChild(vkUserFields, "CreateVKBelegPositionUserFields");
			var ekUserFields = new CreateEKBelegPositionUserFieldsDTO();
			ekUserFields.Add(new CreateEKBelegPositionUserFieldDTO(_resourceDefinitions));
			// The child names given to SetChild must match the names the
			// CreateVKBelegPositionUserFields and CreateEKBelegPositionUserFields properties read,
			// or those getters fall back to a new empty set.
			this.SetChild(ekUserFields, "CreateEKBelegPositionUserFields");
        }



        #endregion

        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionDTO"/>.
        /// </summary>
        /// <param name="dataContainer">Zugrunde liegende DataContainers</param>
        public CreateBelegPositionDTO(IDataContainerElement dataContainer)
            : base(dataContainer)
        {
            //---
            base.CanPost = true;
            // Only the name-based and container-based constructors set CanPost and HasTemplate.
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateBelegPositionDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateBelegPositionDTO(string name, string pluralName, bool createList)
            : base(name, pluralName, createList)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        #endregion

        #region Öffentliche Properties
        #region IdProperties
        #endregion IdProperties
        #region KeyProperties 
        #endregion KeyProperties
        #region NotKeyProperties

        /// <summary>
        /// Gets or sets the Artikelnummer property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Artikelnummer 
        { 
            get { return base.GetValue<string>("Artikelnummer"); }
            set { this["Artikelnummer"] = value; } 
        }

        /// <summary>
        /// Gets or sets the AuspraegungsHandle property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public int AuspraegungsHandle 
        { 
            get { return base.GetValue<int>("AuspraegungsHandle"); }
            set { this["AuspraegungsHandle"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Positionstyp property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public short Positionstyp 
        { 
            get { return base.GetValue<short>("Positionstyp"); }
            set { this["Positionstyp"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Matchcode property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Matchcode 
        { 
            get { return base.GetValue<string>("Matchcode"); }
            set { this["Matchcode"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Bezeichnung1 property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Bezeichnung1 
        { 
            get { return base.GetValue<string>("Bezeichnung1"); }
            set { this["Bezeichnung1"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Bezeichnung2 property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Bezeichnung2 
        { 
            get { return base.GetValue<string>("Bezeichnung2"); }
            set { this["Bezeichnung2"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Langtext property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Langtext 
        { 
            get { return base.GetValue<string>("Langtext"); }
            set { this["Langtext"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Dimensionstext property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public string Dimensionstext 
        { 
            get { return base.GetValue<string>("Dimensionstext"); }
            set { this["Dimensionstext"] = value; } 
        }

        /// <summary>
        /// Gets or sets the IstEinzelpreisManuell property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public bool IstEinzelpreisManuell 
        { 
            get { return base.GetValue<bool>("IstEinzelpreisManuell"); }
            set { this["IstEinzelpreisManuell"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Einzelpreis property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Einzelpreis 
        { 
            get { return base.GetValue<decimal?>("Einzelpreis"); }
            set { this["Einzelpreis"] = value; } 
        }

        /// <summary>
        /// Gets or sets the IstRabattManuell property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = false)]
        public bool IstRabattManuell 
        { 
            get { return base.GetValue<bool>("IstRabattManuell"); }
            set { this["IstRabattManuell"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Rabatt property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Rabatt 
        { 
            get { return base.GetValue<decimal?>("Rabatt"); }
            set { this["Rabatt"] = value; } 
        }

        /// <summary>
        /// Gets or sets the RabattBetrag property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? RabattBetrag 
        { 
            get { return base.GetValue<decimal?>("RabattBetrag"); }
            set { this["RabattBetrag"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Menge property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? Menge 
        { 
            get { return base.GetValue<decimal?>("Menge"); }
            set { this["Menge"] = value; } 
        }

        /// <summary>
        /// Gets or sets the MengeBasis property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public decimal? MengeBasis 
        { 
            get { return base.GetValue<decimal?>("MengeBasis"); }
            set { this["MengeBasis"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Liefertermin property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public DateTime? Liefertermin 
        { 
            get { return base.GetValue<DateTime?>("Liefertermin"); }
            set { this["Liefertermin"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Lieferwoche property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public int? Lieferwoche 
        { 
            get { return base.GetValue<int?>("Lieferwoche"); }
            set { this["Lieferwoche"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Kostenstelle property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Kostenstelle 
        { 
            get { return base.GetValue<string>("Kostenstelle"); }
            set { this["Kostenstelle"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Kostentraeger property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Kostentraeger 
        { 
            get { return base.GetValue<string>("Kostentraeger"); }
            set { this["Kostentraeger"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Sachkonto property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = false, IsNillable = true)]
        public string Sachkonto 
        { 
            get { return base.GetValue<string>("Sachkonto"); }
            set { this["Sachkonto"] = value; } 
        }

		#endregion NotKeyProperties
		#region ChildRelationProperties
		/// <summary>
		/// Childresouce der Resource 'CreateVKBelegPositionUserField'
		/// </summary>       
		[PropertyDefinition(IsMandatory = true, IsNillable = false, IsCollection = true, Relationship = Relationship.AggregationAssociation, ResourceName = "CreateVKBelegPositionUserField")]
		public CreateVKBelegPositionUserFieldsDTO CreateVKBelegPositionUserFields
		{
			// If no child is stored under this name, the factory returns a new, empty collection.
			get { return GetChild("CreateVKBelegPositionUserFields", () => new CreateVKBelegPositionUserFieldsDTO()); }
			set { SetChild(value, "CreateVKBelegPositionUserFields"); }
        }

		/// <summary>
		/// Childresouce der Resource 'CreateEKBelegPositionUserField'
		/// </summary>       
		[PropertyDefinition(IsMandatory = true, IsNillable = false, IsCollection = true, Relationship = Relationship.AggregationAssociation, ResourceName = "CreateEKBelegPositionUserField")]
		public CreateEKBelegPositionUserFieldsDTO CreateEKBelegPositionUserFields
		{
			// Same fallback as for the sales user fields: a missing child yields a new, empty
			// collection.
			get { return GetChild("CreateEKBelegPositionUserFields", () => new CreateEKBelegPositionUserFieldsDTO()); }
			set { SetChild(value, "CreateEKBelegPositionUserFields"); }
        }

		#endregion ChildRelationProperties

        #endregion Öffentliche Properties
        #region Öffentliche Methoden

        #endregion Öffentliche Methoden
   }
}
