/*
 * Has the same members and fallbacks as the generic resource base but implements the tracking
 * marker. Its named constructors apply a search-only profile: get and search are allowed, while
 * every paging direction, delete, post and put are off. The parameterless constructor leaves every
 * flag false.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    /// <summary>
    /// die Tracking-resource sind reinen Container für das Web-Interface ohne Inhalt!!
    /// </summary>
    public abstract class AbstractGenericResourceTracking : IGenericResourceTrackingMarker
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
        /// Returns Name while no non-empty plural has been set; for example, Name "Entry" with
        /// pluralName null reads back "Entry".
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
        /// With the default profile CanPost is false, so this property reads false unless a derived
        /// class sets CanPost or assigns HasTemplate directly. Once it is assigned, the stored
        /// value overrides CanPost.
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

        protected AbstractGenericResourceTracking()
        {
        }

        /// <summary>
        /// Chains with createList false to the constructor that sets the flag profile.
        /// </summary>
        protected AbstractGenericResourceTracking(string name, string pluralName)
        : this(name, pluralName, false)
        {
        }

        /// <summary>
        /// Paging is switched off and search is switched on, which is the reverse of the generic
        /// resource defaults for these flags.
        /// </summary>
        protected AbstractGenericResourceTracking(string name, string pluralName, bool createList)
        {
            CanDelete = false;
            CanGet = true;
            CanPost = false;
            CanPut = false;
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
