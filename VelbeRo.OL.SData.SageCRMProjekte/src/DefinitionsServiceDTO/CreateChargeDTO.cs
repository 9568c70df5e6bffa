namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.OfficeLine.Data;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.Attributes;

    /// <summary>
    /// Resourcenklasse für die Resource "CreateBelegPositionCharge". 
    ///
    ///
    /// </summary>
    public class CreateBelegPositionChargenDTO : DataContainerSet<CreateBelegPositionChargeDTO>
    {
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateBelegPositionCharge". 
    ///
    ///
    /// </summary>
    public class CreateBelegPositionChargeDTO : AbstractServiceResourceDto
    {
        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionChargeDTO"/>.
        /// </summary>
        public CreateBelegPositionChargeDTO()
            : this("CreateBelegPositionCharge", "CreateBelegPositionChargen", true)
        {
			// Charge is set before KeyValue is extended, so the key holds the empty starting
			// value.
			this.Charge = string.Empty;
			// KeyValue is extended only here; changing Charge later leaves the key as "Charge:=;".
			base.KeyValue += "Charge:=" + this.Charge + ";";
			// Menge is mandatory and not nullable, so it starts at 0 rather than being left unset.
			this.Menge = 0;
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionChargeDTO"/>.
        /// </summary>
        /// <param name="containerelement">Zugrunde liegende Containerelement</param>
        public CreateBelegPositionChargeDTO(IDataContainerElement containerelement)
            : base(containerelement)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionChargeDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateBelegPositionChargeDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionChargeDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateBelegPositionChargeDTO(string name, string pluralName, bool createList)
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
        /// Gets or sets the Charge property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Charge 
        { 
            get { return base.GetValue<string>("Charge"); }
            set { this["Charge"] = value; } 
        }

        /// <summary>
        /// Gets or sets the Menge property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public decimal Menge 
        { 
            get { return base.GetValue<decimal>("Menge"); }
            set { this["Menge"] = value; } 
        }

        #endregion NotKeyProperties

        #endregion Öffentliche Properties
        #region Öffentliche Methoden
             
        #endregion Öffentliche Methoden
   }
}
