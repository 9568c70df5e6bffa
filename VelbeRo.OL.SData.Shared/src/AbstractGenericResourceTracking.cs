/*
 * Base for tracking-style generic resource descriptions, implementing
 * IGenericResourceTrackingMarker. It carries capability flags and naming, sync, batching and
 * documentation settings. Its constructors start with get and search enabled, index paging
 * disabled and every other capability off. PluralName and HasTemplate are computed on read from
 * Name and CanPost until they are set explicitly.
 */
using Sagede.Shared.SData.Schema;

// ReSharper disable CheckNamespace
namespace VelbeRo.OL.SData.Shared
// ReSharper restore CheckNamespace
{
    public abstract class AbstractGenericResourceTracking : IGenericResourceTrackingMarker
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
            get { return string.IsNullOrEmpty(_pluralName) ? Name : _pluralName; }
            set { _pluralName = value; }
        }

        public string Label { get; set; }

        public bool SupportsETag { get; set; }

        public int SyncConflictPriority { get; set; }

        public BatchingMode BatchingMode { get; set; }

        public bool HasTemplate
        {
            // Until set, this follows CanPost. It is false after construction and turns true once
            // a subclass sets CanPost. An explicit false stays false even when CanPost is true.
            get { return _hasTemplate.HasValue ? _hasTemplate.Value : CanPost; }
            set { _hasTemplate = value; }
        }

        public bool HasUuid { get; set; }

        public bool IsSyncSource { get; set; }

        public bool IsSyncTarget { get; set; }

        public string Documentation { get; set; }

        public string Path { get; set; }

        #endregion

        private AbstractGenericResourceTracking()
        {
        }

        public AbstractGenericResourceTracking(string name, string pluralName)
            : this(name, pluralName, false)
        {
        }

        public AbstractGenericResourceTracking(string name, string pluralName, bool createList)
        {
            CanDelete = false;
            CanGet = true;
            CanPost = false;
            CanPut = false;
            // Search starts on and index paging starts off here, the reverse of the plain generic
            // resource defaults.
            CanSearch = true;
            CanPageIndex = false;
            CanPageNext = false;
            CanPagePrevious = false;
            Name = name;
            PluralName = pluralName;
            CreateList = createList;
        }
    }
}
