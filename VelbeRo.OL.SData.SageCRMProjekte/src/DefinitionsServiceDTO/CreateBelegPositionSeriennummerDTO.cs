namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.Attributes;

    /// <summary>
    /// Resourcenklasse für die Resource "CreateBelegPositionSeriennummer". 
    ///
    ///
    /// </summary>
    public class CreateBelegPositionSeriennummernDTO : DataContainerSet<CreateBelegPositionSeriennummerDTO>
    {
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateBelegPositionSeriennummer". 
    ///
    ///
    /// </summary>
    public class CreateBelegPositionSeriennummerDTO : AbstractServiceResourceDto
    {
        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionSeriennummerDTO"/>.
        /// </summary>
        public CreateBelegPositionSeriennummerDTO()
            : this("CreateBelegPositionSeriennummer", "CreateBelegPositionSeriennummern", true)
        {
			// Seriennummer is set before KeyValue is extended, so the key is built from the empty
			// starting value.
			this.Seriennummer = string.Empty;
			// The key fragment is appended once, here; a Seriennummer assigned later does not
			// update KeyValue. With an empty number the fragment is "Seriennummer:=;".
			base.KeyValue += "Seriennummer:=" + this.Seriennummer + ";";
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionSeriennummerDTO"/>.
        /// </summary>
        /// <param name="containerelement">Zugrunde liegende Containerelement</param>
        public CreateBelegPositionSeriennummerDTO(IDataContainerElement containerelement)
            : base(containerelement)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionSeriennummerDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateBelegPositionSeriennummerDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateBelegPositionSeriennummerDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateBelegPositionSeriennummerDTO(string name, string pluralName, bool createList)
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
        /// Gets or sets the Seriennummer property.
        /// </summary>       
        [PropertyDefinition(IsMandatory = true, IsNillable = false)]
        public string Seriennummer 
        { 
            get { return base.GetValue<string>("Seriennummer"); }
            set { this["Seriennummer"] = value; } 
        }

        #endregion NotKeyProperties

        #endregion Öffentliche Properties
        #region Öffentliche Methoden
             
        #endregion Öffentliche Methoden
   }
}
