namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    using System.Linq;
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.Attributes;

    /// <summary>
    /// Resourcenklasse für die Resource "CreateVKBelegUserField". 
    ///
    ///
    /// </summary>
    public class CreateVKBelegUserFieldsDTO : DataContainerSet<CreateVKBelegUserFieldDTO>
    {
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateVKBelegUserField". 
    ///
    ///
    /// </summary>
    [UserFieldsSource(SourceTablename = "KHKVKBelege")]
    public class CreateVKBelegUserFieldDTO : AbstractServiceResourceDto
    {
        #region Private-Felder

        /// <summary>
        /// Defintiion der Resource, kann null sein
        /// </summary>
        private readonly ResourceDefinitionCollection _resourceDefinitions;
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegUserFieldDTO"/>.
        /// </summary>
        public CreateVKBelegUserFieldDTO()
            : base("CreateVKBelegUserField", "CreateVKBelegUserFields", true)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegUserFieldDTO"/>.
        /// </summary>
		/// <param name="resourceDefinitions">Mögliche Defintion der Resource</param>
		public CreateVKBelegUserFieldDTO(ResourceDefinitionCollection resourceDefinitions)
            : base("CreateVKBelegUserField", "CreateVKBelegUserFields", true)
		{
			// A null or empty collection leaves every user field without a value, and no exception
			// is thrown.
			this._resourceDefinitions = resourceDefinitions;
		    if (_resourceDefinitions == null || !_resourceDefinitions.Any())
		    {
		        return;
		    }

		    ResourceDefinition resourceDefinition;
		    // The lookup uses this resource's own Name, "CreateVKBelegUserField". If no definition
		    // has that name, the resource stays empty.
		    if (!_resourceDefinitions.TryGetByName(Name, out resourceDefinition))
		    {
		        return;
		    }

		    foreach (var property in resourceDefinition.Properties)
		    {
		        // Each property defined for this resource is written with its default value.
		        // Properties are added by name, so the field set follows the definition, not fixed
		        // members.
		        this[property.Name] = property.DefaultValue;
		    }
			
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegUserFieldDTO"/>.
        /// </summary>
        /// <param name="dataContainer">Zugrunde liegende DataContainers</param>
        public CreateVKBelegUserFieldDTO(IDataContainerElement dataContainer)
            : base(dataContainer)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateVKBelegUserFieldDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateVKBelegUserFieldDTO(string name, string pluralName, bool createList)
            : base(name, pluralName, createList)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        #endregion
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateEKBelegUserField". 
    ///
    ///
    /// </summary>
    public class CreateEKBelegUserFieldsDTO : DataContainerSet<CreateEKBelegUserFieldDTO>
    {
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateEKBelegUserField". 
    ///
    ///
    /// </summary>
    [UserFieldsSource(SourceTablename = "KHKEKBelege")]
    public class CreateEKBelegUserFieldDTO : AbstractServiceResourceDto
    {
        #region Private-Felder

        /// <summary>
        /// Defintiion der Resource, kann null sein
        /// </summary>
        private readonly ResourceDefinitionCollection _resourceDefinitions;
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegUserFieldDTO"/>.
        /// </summary>
        public CreateEKBelegUserFieldDTO()
            : base("CreateEKBelegUserField", "CreateEKBelegUserFields", true)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegUserFieldDTO"/>.
        /// </summary>
		/// <param name="resourceDefinitions">Mögliche Defintion der Resource</param>
		public CreateEKBelegUserFieldDTO(ResourceDefinitionCollection resourceDefinitions)
            : base("CreateEKBelegUserField", "CreateEKBelegUserFields", true)
		{
			// Same rule as the sales version: no definitions means no fields are filled.
			this._resourceDefinitions = resourceDefinitions;
		    if (_resourceDefinitions == null || !_resourceDefinitions.Any())
		    {
		        return;
		    }

		    ResourceDefinition resourceDefinition;
		    // The lookup uses Name, "CreateEKBelegUserField"; if it is missing, nothing is copied.
		    if (!_resourceDefinitions.TryGetByName(Name, out resourceDefinition))
		    {
		        return;
		    }

		    foreach (var property in resourceDefinition.Properties)
		    {
		        // Default values from the definition become the initial field values, one entry
		        // per defined property.
		        this[property.Name] = property.DefaultValue;
		    }
			
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegUserFieldDTO"/>.
        /// </summary>
        /// <param name="dataContainer">Zugrunde liegende DataContainers</param>
        public CreateEKBelegUserFieldDTO(IDataContainerElement dataContainer)
            : base(dataContainer)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateEKBelegUserFieldDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateEKBelegUserFieldDTO(string name, string pluralName, bool createList)
            : base(name, pluralName, createList)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        #endregion
    }
}
