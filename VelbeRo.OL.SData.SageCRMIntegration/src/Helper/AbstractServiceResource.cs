/*
 * Provides two bases for service resource markers with the same capability flags and metadata. One
 * is a plain class. The other also derives from DataContainer, so an instance can carry field data
 * as well. Their named constructors allow get and index paging and switch off next and previous
 * paging, delete, post, put and search. The constructors that take only a data container element,
 * and the parameterless ones, leave every flag false. In both classes PluralName falls back to
 * Name, and HasTemplate falls back to CanPost.
 */
using Sagede.Core.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public abstract class AbstractServiceResource : IServiceResourceMarker
    {
        public bool CreateList { get; set; }
        public bool CanDelete { get; set; }
        public bool CanGet { get; set; }
        public bool CanPost { get; set; }
        public bool CanPut { get; set; }
        public bool CanSearch { get; set; }
        public bool CanPageIndex { get; set; }
        public bool CanPageNext { get; set; }
        public bool CanPagePrevious { get; set; }

        public string Name { get; set; }

        private string _pluralName;
        /// <summary>
        /// An empty or null stored plural yields Name, so a derived class that passes no plural
        /// gets its singular name back.
        /// </summary>
        public string PluralName
        {
            get
            {
                if (string.IsNullOrEmpty(_pluralName))
                {
                    return Name;
                }
                return _pluralName;
            }
            set
            {
                _pluralName = value;
            }
        }

        public bool SupportsETag { get; set; }
        public int SyncConflictPriority { get; set; }
        public BatchingMode BatchingMode { get; set; }

        private bool? _hasTemplate;
        /// <summary>
        /// Reads CanPost until assigned. With the default profile that gives false, and after an
        /// explicit assignment the stored value is kept regardless of CanPost.
        /// </summary>
        public bool HasTemplate
        {
            get
            {
                if (_hasTemplate.HasValue)
                {
                    return _hasTemplate.Value;
                }
                return CanPost;
            }
            set
            {
                _hasTemplate = value;
            }
        }

        public bool HasUuid { get; set; }
        public bool IsSyncSource { get; set; }
        public bool IsSyncTarget { get; set; }
        public string Documentation { get; set; }
        public string Path { get; set; }

        protected AbstractServiceResource()
        {
        }

        protected AbstractServiceResource(string name, string pluralName)
        : this(name, pluralName, false)
        {
        }

        /// <summary>
        /// Only the index paging mode is on; a derived class that needs next or previous paging has
        /// to switch those flags on itself.
        /// </summary>
        protected AbstractServiceResource(string name, string pluralName, bool createList)
        {
            CanDelete = false;
            CanGet = true;
            CanPost = false;
            CanPut = false;
            CanSearch = false;
            CanPageIndex = true;
            CanPageNext = false;
            CanPagePrevious = false;

            Name = name;
            PluralName = pluralName;
            CreateList = createList;
        }
    }

    /// <summary>
    /// Repeats the members of AbstractServiceResource instead of inheriting them, because its
    /// single base class is DataContainer.
    /// </summary>
    public abstract class AbstractServiceResourceDTO : DataContainer, IServiceResourceMarker
    {
        public bool CreateList { get; set; }
        public bool CanDelete { get; set; }
        public bool CanGet { get; set; }
        public bool CanPost { get; set; }
        public bool CanPut { get; set; }
        public bool CanSearch { get; set; }
        public bool CanPageIndex { get; set; }
        public bool CanPageNext { get; set; }
        public bool CanPagePrevious { get; set; }

        public string Name { get; set; }

        private string _pluralName;
        /// <summary>
        /// Uses the same fallback as the plain class: an empty plural reads as Name.
        /// </summary>
        public string PluralName
        {
            get
            {
                if (string.IsNullOrEmpty(_pluralName))
                {
                    return Name;
                }
                return _pluralName;
            }
            set
            {
                _pluralName = value;
            }
        }

        public bool SupportsETag { get; set; }
        public int SyncConflictPriority { get; set; }
        public BatchingMode BatchingMode { get; set; }

        private bool? _hasTemplate;
        /// <summary>
        /// Follows CanPost until a value is assigned.
        /// </summary>
        public bool HasTemplate
        {
            get
            {
                if (_hasTemplate.HasValue)
                {
                    return _hasTemplate.Value;
                }
                return CanPost;
            }
            set
            {
                _hasTemplate = value;
            }
        }

        public bool HasUuid { get; set; }
        public bool IsSyncSource { get; set; }
        public bool IsSyncTarget { get; set; }
        public string Documentation { get; set; }
        public string Path { get; set; }

        protected AbstractServiceResourceDTO()
        {
        }

        /// <summary>
        /// Wraps an existing element through the DataContainer base and sets no flag, so CanGet and
        /// every other flag stay false and Name stays null.
        /// </summary>
        protected AbstractServiceResourceDTO(IDataContainerElement dataContainer)
        : base(dataContainer)
        {
        }

        /// <summary>
        /// Chains with createList false; the base DataContainer is built by its parameterless
        /// constructor.
        /// </summary>
        protected AbstractServiceResourceDTO(string name, string pluralName)
        : this(name, pluralName, false)
        {
        }

        protected AbstractServiceResourceDTO(string name, string pluralName, bool createList)
        {
            CanDelete = false;
            CanGet = true;
            CanPost = false;
            CanPut = false;
            CanSearch = false;
            CanPageIndex = true;
            CanPageNext = false;
            CanPagePrevious = false;

            Name = name;
            PluralName = pluralName;
            CreateList = createList;
        }

        /// <summary>
        /// Combines the flag profile with an existing element. The base constructor runs first, so
        /// the flags and names are assigned after the DataContainer part exists.
        /// </summary>
        protected AbstractServiceResourceDTO(string name, string pluralName, bool createList,
                                          IDataContainerElement dataContainer)
        : base(dataContainer)
        {
            CanDelete = false;
            CanGet = true;
            CanPost = false;
            CanPut = false;
            CanSearch = false;
            CanPageIndex = true;
            CanPageNext = false;
            CanPagePrevious = false;

            Name = name;
            PluralName = pluralName;
            CreateList = createList;
        }
    }
}
