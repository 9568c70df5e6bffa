/*
 * Counterpart of the service resource DTO built on DataContainerSet instead of DataContainer,
 * carrying the same IServiceResourceMarker descriptor settings. T only types the container
 * argument of two constructors, and that argument is cast to IDataContainerElement before it
 * reaches the base set.
 */
using Sagede.Core.Data;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper
{
	public abstract class _AbstractServiceResourceDTOSet<T>: DataContainerSet, IServiceResourceMarker
	{
		public _AbstractServiceResourceDTOSet() { }
		/// <summary>
		/// An argument that is not an IDataContainerElement becomes null through the as cast. This
		/// constructor, like the parameterless one, sets none of the default flags.
		/// </summary>
		public _AbstractServiceResourceDTOSet(T dataContainer) : base(dataContainer as IDataContainerElement) { }
		public _AbstractServiceResourceDTOSet(string name, string pluralName) : this(name, pluralName, false) { }
		/// <summary>
		/// Default profile: GET and index paging on, every other operation and paging flag off.
		/// </summary>
		public _AbstractServiceResourceDTOSet(string name, string pluralName, bool createList)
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
		public _AbstractServiceResourceDTOSet(string name, string pluralName, bool createList, T dataContainer) : base(dataContainer as IDataContainerElement)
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
		/// A null or empty stored plural falls back to Name; for example, Name "Item" with no
		/// plural gives "Item".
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
		/// While unset, the value is derived from CanPost. Any assignment, true or false, replaces
		/// that link for good, since a bool cannot clear the nullable field.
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
