/*
 * Base for service resource DTOs: a DataContainer that also carries IServiceResourceMarker
 * descriptor settings such as allowed operations, paging modes, names, sync and ETag options. The
 * named constructors apply a read-only default profile. The parameterless and container-only
 * constructors leave every flag at its type default.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper {
	public abstract class AbstractServiceResourceDTO: DataContainer, IServiceResourceMarker
	{
		public AbstractServiceResourceDTO() { }
		public AbstractServiceResourceDTO(IDataContainerElement dataContainer) : base(dataContainer) { }
		public AbstractServiceResourceDTO(string name, string pluralName) : this(name, pluralName, false) { }
		/// <summary>
		/// Default profile: only GET and index paging are enabled, and delete, post, put, search
		/// and next or previous paging stay off.
		/// </summary>
		public AbstractServiceResourceDTO(string name, string pluralName, bool createList)
		{
			this.CanDelete = false;
			this.CanGet = true;
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = false;
			this.CanPageIndex = true;
			this.CanPageNext = false;
			this.CanPagePrevious = false;
			this.Name = name;
			this.PluralName = pluralName;
			this.CreateList = createList;
		}
		/// <summary>
		/// Same defaults as above, but the base DataContainer is built from the given element.
		/// </summary>
		public AbstractServiceResourceDTO(string name, string pluralName, bool createList, IDataContainerElement dataContainer): base(dataContainer)
		{
			this.CanDelete = false;
			this.CanGet = true;
			this.CanPost = false;
			this.CanPut = false;
			this.CanSearch = false;
			this.CanPageIndex = true;
			this.CanPageNext = false;
			this.CanPagePrevious = false;
			this.Name = name;
			this.PluralName = pluralName;
			this.CreateList = createList;
		}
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
		/// Falls back to Name when the stored plural is null or empty, so an unset plural for
		/// "Order" reads back as "Order".
		/// </summary>
		public string PluralName
		{
			get
			{
				if(string.IsNullOrEmpty(this._pluralName))
				{
					return this.Name;
				}
				else
				{
					return this._pluralName;
				}
			}
			set { this._pluralName = value; }
		}
		public bool SupportsETag { get; set; }
		public int SyncConflictPriority { get; set; }
		private bool? _hasTemplate;
		/// <summary>
		/// Until it is set explicitly, this follows CanPost, so the default profile reports no
		/// template. Once set, the stored value wins even if CanPost later changes.
		/// </summary>
		public bool HasTemplate
		{
			get
			{
				if(this._hasTemplate == null)
				{
					return CanPost;
				}
				return this._hasTemplate.Value;
			}
			set
			{
				this._hasTemplate = value;
			}
		}
		public bool HasUuid { get; set; }
		public bool IsSyncSource { get; set; }
		public bool IsSyncTarget { get; set; }
		public string Documentation { get; set; }
		public string Path { get; set; }
		public BatchingMode BatchingMode { get; set; }
	}
}
