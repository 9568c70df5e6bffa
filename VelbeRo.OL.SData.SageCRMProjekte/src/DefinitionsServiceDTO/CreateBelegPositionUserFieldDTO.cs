namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsServiceDTO
{
    using System.Linq;
    using Sagede.Core.Data;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using VelbeRo.OL.SData.Shared.Attributes;

    /// <summary>
    /// Resourcenklasse für die Resource "CreateVKBelegPositionUserField". 
    ///
    ///
    /// </summary>
    public class CreateVKBelegPositionUserFieldsDTO : DataContainerSet<CreateVKBelegPositionUserFieldDTO>
    {
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateVKBelegPositionUserField". 
    ///
    ///
    /// </summary>
    [UserFieldsSource(SourceTablename = "KHKVKBelegePositionen")]
    public class CreateVKBelegPositionUserFieldDTO : AbstractServiceResourceDto
    {
        #region Private-Felder

        /// <summary>
        /// Defintiion der Resource, kann null sein
        /// </summary>
        private readonly ResourceDefinitionCollection _resourceDefinitions;
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegPositionUserFieldDTO"/>.
        /// </summary>
        public CreateVKBelegPositionUserFieldDTO()
            : base("CreateVKBelegPositionUserField", "CreateVKBelegPositionUserFields", true)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegPositionUserFieldDTO"/>.
        /// </summary>
		/// <param name="resourceDefinitions">Mögliche Defintion der Resource</param>
		public CreateVKBelegPositionUserFieldDTO(ResourceDefinitionCollection resourceDefinitions)
            : base("CreateVKBelegPositionUserField", "CreateVKBelegPositionUserFields", true)
		{
			// Null or empty definitions end construction here, leaving the element without fields.
			// The placeholder built by CreateBelegPositionDTO relies on this.
			this._resourceDefinitions = resourceDefinitions;
		    if (_resourceDefinitions == null || !_resourceDefinitions.Any())
		    {
		        return;
		    }

		    ResourceDefinition resourceDefinition;
		    // The definition is found by this resource's Name, "CreateVKBelegPositionUserField".
		    // If it is absent, the element stays empty.
		    if (!_resourceDefinitions.TryGetByName(Name, out resourceDefinition))
		    {
		        return;
		    }

		    foreach (var property in resourceDefinition.Properties)
		    {
		        // Each defined property is set to its default value under its own name.
		        this[property.Name] = property.DefaultValue;
		    }
			
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegPositionUserFieldDTO"/>.
        /// </summary>
        /// <param name="dataContainer">Zugrunde liegende DataContainers</param>
        public CreateVKBelegPositionUserFieldDTO(IDataContainerElement dataContainer)
            : base(dataContainer)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegPositionUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateVKBelegPositionUserFieldDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateVKBelegPositionUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateVKBelegPositionUserFieldDTO(string name, string pluralName, bool createList)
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
    /// Resourcenklasse für die Resource "CreateEKBelegPositionUserField". 
    ///
    ///
    /// </summary>
    public class CreateEKBelegPositionUserFieldsDTO : DataContainerSet<CreateEKBelegPositionUserFieldDTO>
    {
    }

    /// <summary>
    /// Resourcenklasse für die Resource "CreateEKBelegPositionUserField". 
    ///
    ///
    /// </summary>
    [UserFieldsSource(SourceTablename = "KHKEKBelegePositionen")]
    public class CreateEKBelegPositionUserFieldDTO : AbstractServiceResourceDto
    {
        #region Private-Felder

        /// <summary>
        /// Defintiion der Resource, kann null sein
        /// </summary>
        private ResourceDefinitionCollection _resourceDefinitions;
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegPositionUserFieldDTO"/>.
        /// </summary>
        public CreateEKBelegPositionUserFieldDTO()
            : base("CreateEKBelegPositionUserField", "CreateEKBelegPositionUserFields", true)
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegPositionUserFieldDTO"/>.
        /// </summary>
		/// <param name="resourceDefinitions">Mögliche Defintion der Resource</param>
		public CreateEKBelegPositionUserFieldDTO(ResourceDefinitionCollection resourceDefinitions)
            : base("CreateEKBelegPositionUserField", "CreateEKBelegPositionUserFields", true)
		{
			// This field is not readonly, unlike its siblings, but it is assigned only here.
			this._resourceDefinitions = resourceDefinitions;
		    if (_resourceDefinitions == null || !_resourceDefinitions.Any())
		    {
		        return;
		    }

		    ResourceDefinition resourceDefinition;
		    // The lookup uses Name, "CreateEKBelegPositionUserField"; if it is not found, nothing
		    // is copied.
		    if (!_resourceDefinitions.TryGetByName(Name, out resourceDefinition))
		    {
		        return;
		    }

		    foreach (var property in resourceDefinition.Properties)
		    {
		        // Fields come from the definition's properties, each set to its default value.
		        this[property.Name] = property.DefaultValue;
		    }
			
		}

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegPositionUserFieldDTO"/>.
        /// </summary>
        /// <param name="dataContainer">Zugrunde liegende DataContainers</param>
        public CreateEKBelegPositionUserFieldDTO(IDataContainerElement dataContainer)
            : base(dataContainer)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegPositionUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        public CreateEKBelegPositionUserFieldDTO(string name, string pluralName)
            : base(name, pluralName, true)
        {
            //---
            base.CanPost = true;
            base.HasTemplate = true;
            //---
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="CreateEKBelegPositionUserFieldDTO"/>.
        /// </summary>
        /// <param name="name">Name der Resource</param>
        /// <param name="pluralName">Name der Resource im Plural</param>
        /// <param name="createList">Soll ein internes <see cref="DataContainer"/> erstellt werden.</param>
        /// <remarks>
        /// Wird das DataContainer nicht erstellt, so muss später die Liste der Elemente erstellt und 
        /// dem DataContainer zugewiesen werden.
        /// </remarks>
        public CreateEKBelegPositionUserFieldDTO(string name, string pluralName, bool createList)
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
