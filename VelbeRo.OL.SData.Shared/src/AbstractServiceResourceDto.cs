/*
 * Service resource description that is also a DataContainer, so one object carries both the
 * resource's capability and naming metadata and its data. Constructors taking a name set the
 * default capabilities: get and index paging on, the rest off. The two constructors without a
 * name, including the one wrapping an existing data container element, set no flags, so every
 * capability reads false there. PluralName and HasTemplate are worked out on read from Name and
 * CanPost until given their own values.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;

// ReSharper disable CheckNamespace
namespace VelbeRo.OL.SData.Shared
// ReSharper restore CheckNamespace
{
    public abstract class AbstractServiceResourceDto : DataContainer, IServiceResourceMarker
    {
        #region private Members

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
            // A null or empty plural gives back Name.
            get { return string.IsNullOrEmpty(_pluralName) ? Name : _pluralName; }
            set { _pluralName = value; }
        }

        public string Label { get; set; }

        public bool SupportsETag { get; set; }

        public int SyncConflictPriority { get; set; }

        public BatchingMode BatchingMode { get; set; }

        public bool HasTemplate
        {
            // The check is inverted but the rule is the same: with nothing set, CanPost decides.
            // After HasTemplate = false, it stays false whatever CanPost is.
            get { return !_hasTemplate.HasValue ? CanPost : _hasTemplate.Value; }
            set { _hasTemplate = value; }
        }

        public bool HasUuid { get; set; }

        public bool IsSyncSource { get; set; }

        public bool IsSyncTarget { get; set; }

        public string Documentation { get; set; }

        public string Path { get; set; }

        #endregion

        /// <summary>
        /// Leaves Name null and every flag false, CanGet included.
        /// </summary>
        public AbstractServiceResourceDto()
        {
        }

        public AbstractServiceResourceDto(IDataContainerElement dataContainer)
            : base(dataContainer)
        {
        }

        public AbstractServiceResourceDto(string name, string pluralName)
            : this(name, pluralName, false)
        {
        }

        public AbstractServiceResourceDto(string name, string pluralName, bool createList)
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
        /// Hands the element to the DataContainer base first, then applies the same defaults as the
        /// constructor without an element.
        /// </summary>
        public AbstractServiceResourceDto(string name, string pluralName, bool createList, IDataContainerElement dataContainer)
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
