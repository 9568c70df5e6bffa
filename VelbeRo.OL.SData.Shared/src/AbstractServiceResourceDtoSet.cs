/*
 * Service resource description built on DataContainerSet, generic over the element type T it can
 * be seeded with. It carries capability, naming, sync and documentation metadata. Constructors
 * that take a name apply the default capabilities: get and index paging on, the rest off. The
 * parameterless and T-only constructors set none, leaving every flag false. PluralName and
 * HasTemplate are derived on read from Name and CanPost until set.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;

// ReSharper disable CheckNamespace
namespace VelbeRo.OL.SData.Shared
// ReSharper restore CheckNamespace
{
    public abstract class AbstractServiceResourceDtoSet<T> : DataContainerSet, IServiceResourceMarker
    {
        #region private Members

        /// <summary>
        /// Null until HasTemplate is assigned; until then, CanPost is reported.
        /// </summary>
        private bool? _hasTemplate;
        private string _pluralName;

        #endregion

        #region public Members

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

        public string PluralName
        {
            get { return string.IsNullOrEmpty(_pluralName) ? Name : _pluralName; }
            set { _pluralName = value; }
        }

        public string Label { get; set; }

        public bool SupportsETag { get; set; }

        public int SyncConflictPriority { get; set; }

        public BatchingMode BatchingMode { get; set; }

        public bool HasTemplate
        {
            // For example, CanPost is false after construction, so this reads false. Setting
            // CanPost to true turns this true without touching HasTemplate.
            get { return _hasTemplate.HasValue ? _hasTemplate.Value : CanPost; }
            set { _hasTemplate = value; }
        }

        public bool HasUuid { get; set; }

        public bool IsSyncSource { get; set; }

        public bool IsSyncTarget { get; set; }

        public string Documentation { get; set; }

        public string Path { get; set; }

        #endregion

        public AbstractServiceResourceDtoSet()
        {
        }

        /// <summary>
        /// The 'as' cast passes null to the base when the given T is not an IDataContainerElement.
        /// </summary>
        public AbstractServiceResourceDtoSet(T dataContainer)
            : base(dataContainer as IDataContainerElement)
        {
        }

        public AbstractServiceResourceDtoSet(string name, string pluralName)
            : this(name, pluralName, false)
        {
        }

        public AbstractServiceResourceDtoSet(string name, string pluralName, bool createList)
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
        /// The base receives the element first; the flags below then get the same defaults as the
        /// three-argument constructor.
        /// </summary>
        public AbstractServiceResourceDtoSet(string name, string pluralName, bool createList, T dataContainer)
            : base(dataContainer as IDataContainerElement)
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
