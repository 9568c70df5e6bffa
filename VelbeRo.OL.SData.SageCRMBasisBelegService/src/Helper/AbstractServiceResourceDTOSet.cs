using Sagede.Core.Data;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
    /// <summary>
    /// Base set for service resource DTOs that carries the SData capability flags; T is cast to
    /// IDataContainerElement, so a T that does not implement it reaches the base as null.
    /// </summary>
    public abstract class AbstractServiceResourceDTOSet<T> : DataContainerSet, IServiceResourceMarker
    {
        #region Properties

        public bool CreateList { get; set; }
        public bool CanDelete { get; set; }
        public bool CanGet { get; set; }
        public bool CanPost { get; set; }
        public bool CanPut { get; set; }
        public bool CanSearch { get; set; }
        public bool CanPageIndex { get; set; }
        public bool CanPageNext { get; set; }
        public bool CanPagePrevious { get; set; }

        /// <summary>
        /// Gets and sets the name of the resource.
        /// </summary>
        /// <value>
        /// The name of the resource.
        /// </value>
        public string Name { get; set; }

        private string _pluralName = null;
        /// <summary>
        /// Gets and sets the plural name for the resource.
        /// If not specified, use Name instead.
        /// </summary>
        /// <value>
        /// The plural name.
        /// </value>
        public string PluralName
        {
            get
            {
                // An empty or null plural name falls back to Name, so clearing it never yields an
                // empty plural.
                return string.IsNullOrEmpty(_pluralName) ? Name : _pluralName;
            }
            set
            {
                _pluralName = value;
            }
        }

        /// <summary>
        /// Gets and sets a value indicating whether the service supports optimistic concurrency.
        /// </summary>
        public bool SupportsETag { get; set; }

        /// <summary>
        /// Gets or sets the sync conflict priority.
        /// </summary>
        /// <value>The sync conflict priority.</value>
        public int SyncConflictPriority { get; set; }

        public BatchingMode BatchingMode { get; set; }

        private bool? _hasTemplate = null;
        public bool HasTemplate
        {
            get
            {
                // Until HasTemplate is set explicitly it follows CanPost, so a resource that
                // accepts POST offers a template by default.
                return _hasTemplate.HasValue ? _hasTemplate.Value : CanPost;
            }
            set
            {
                _hasTemplate = value;
            }
        }

        /// <summary>
        /// Indicates if the resource should use unique identifiers.
        /// </summary>
        public bool HasUuid { get; set; }

        /// <summary>
        /// Indicates if the resource is SData Sync source.
        /// </summary>
        public bool IsSyncSource { get; set; }

        /// <summary>
        /// Indicates if the resource is SData Sync target.
        /// </summary>
        public bool IsSyncTarget { get; set; }

        /// <summary>
        /// Gets or sets the documentation for the resource.
        /// </summary>
        public string Documentation { get; set; }

        public string Path { get; set; }

        #endregion

        #region Factory

        public AbstractServiceResourceDTOSet() : base()
        {
        }
        /// <summary>
        /// Initializes a new instance of the AbstractServiceResourceDTOSet class.
        /// </summary>
        public AbstractServiceResourceDTOSet(T DataContainer)
            : base(DataContainer as IDataContainerElement)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name">Defines the resource name</param>
        /// <param name="PluralName">Defines the resource plural name</param>
        public AbstractServiceResourceDTOSet(string Name, string PluralName) : this(Name, PluralName, false)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name">Defines the resource name</param>
        /// <param name="PluralName">Defines the resource plural name</param>
        /// <param name="CreateList">Defines if the ressource should create a list response</param>
        public AbstractServiceResourceDTOSet(string Name, string PluralName, bool CreateList)
        {
            // Defaults make the resource read only with index paging only; callers must enable
            // search, post and next or previous paging themselves.
            this.CanDelete = false;
            this.CanGet = true;
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = false;
            this.CanPageIndex = true;
            this.CanPageNext = false;
            this.CanPagePrevious = false;
            this.Name = Name;
            this.PluralName = PluralName;
            this.CreateList = CreateList;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Name">Defines the resource name</param>
        /// <param name="PluralName">Defines the resource plural name</param>
        /// <param name="CreateList">Defines if the ressource should create a list response</param>
        /// <param name="DataContainer">Container beinhaltet Ergebnisdaten und DataContainer Definition</param>
        public AbstractServiceResourceDTOSet(string Name, string PluralName, bool CreateList, T DataContainer)
            : base(DataContainer as IDataContainerElement)
        {
            // These defaults repeat the ones in the constructor without a container and must be
            // kept in step with them.
            this.CanDelete = false;
            this.CanGet = true;
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = false;
            this.CanPageIndex = true;
            this.CanPageNext = false;
            this.CanPagePrevious = false;
            this.Name = Name;
            this.PluralName = PluralName;
            this.CreateList = CreateList;
        }
        #endregion

    }
}
