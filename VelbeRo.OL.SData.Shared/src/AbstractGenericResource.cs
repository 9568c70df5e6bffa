/*
 * Base for generic resource descriptions. Each one holds capability flags (delete, get, post, put,
 * search, paging) plus naming, sync, batching and documentation settings that subclasses fill in.
 * The public constructors give every instance a name and plural name and start with only get and
 * index paging enabled. PluralName and HasTemplate are worked out on read, so they follow Name and
 * CanPost until they are given values of their own.
 */
using Sagede.Shared.SData.Schema;

// ReSharper disable CheckNamespace
namespace VelbeRo.OL.SData.Shared
// ReSharper restore CheckNamespace
{
    public abstract class AbstractGenericResource : IGenericResourceMarker
    {
        #region private Members

        /// <summary>
        /// Null means not set; while it is null, HasTemplate reports CanPost.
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
            // A null or empty plural falls back to Name: constructed with ("customer", null), this
            // returns "customer".
            get { return string.IsNullOrEmpty(_pluralName) ? Name : _pluralName; }
            set { _pluralName = value; }
        }

        public string Label { get; set; }

        public bool SupportsETag { get; set; }

        public int SyncConflictPriority { get; set; }

        public BatchingMode BatchingMode { get; set; }

        public bool HasTemplate
        {
            get { return _hasTemplate.HasValue ? _hasTemplate.Value : CanPost; }
            set { _hasTemplate = value; }
        }

        public bool HasUuid { get; set; }

        public bool IsSyncSource { get; set; }

        public bool IsSyncTarget { get; set; }

        public string Documentation { get; set; }

        public string Path { get; set; }

        #endregion

        /// <summary>
        /// Because this constructor is private, derived classes must chain to a constructor that
        /// takes a name.
        /// </summary>
        private AbstractGenericResource()
        {
        }

        public AbstractGenericResource(string name, string pluralName)
            : this(name, pluralName, false)
        {
        }

        public AbstractGenericResource(string name, string pluralName, bool createList)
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
