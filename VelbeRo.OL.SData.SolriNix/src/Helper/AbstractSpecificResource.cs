/*
 * Base for specific resource descriptors implementing ISpecificResourceMarker, holding operation
 * and paging flags, names, sync and ETag options, documentation, path and batching mode. Its
 * private parameterless constructor forces subclasses through the named constructors, which apply
 * the defaults.
 */
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper {
	public abstract class AbstractSpecificResource: ISpecificResourceMarker
	{
		private AbstractSpecificResource() { }
		public AbstractSpecificResource(string Name, string PluralName): this(Name, PluralName, false) { }
		/// <summary>
		/// Defaults enable only GET and index paging, and every other operation and paging flag
		/// starts off.
		/// </summary>
		public AbstractSpecificResource(string Name, string PluralName, bool CreateList)
		{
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
		/// Returns Name whenever the stored plural is null or empty.
		/// </summary>
		public string PluralName
		{
			get
			{
				if (string.IsNullOrEmpty(this._pluralName))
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
		/// An explicitly set value takes precedence. Otherwise the result mirrors CanPost at the
		/// time of reading, so enabling POST later also turns the template on.
		/// </summary>
		public bool HasTemplate
		{
			get
			{
				if (this._hasTemplate.HasValue)
				{
					return this._hasTemplate.Value;
				}
				return CanPost;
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
