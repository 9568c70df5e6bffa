using System;
using System.Collections.Generic;
using System.Linq;
using Sagede.Shared.SData.Schema;
using System.Text;
using VelbeRo.OL.SData.Shared;

namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGenericTracking
{
	//////////////////////////////////////////////////////////////////////////////////

	/// <summary>
    /// Resource: Projekteschritttracking
    /// Table: dbo.ProjekteSchritte_Tracking;
    /// Base table: dbo.KHKProjekteSchritte
	/// </summary>
	public class ProjekteSchritte_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public ProjekteSchritte_TrackingResource()
            : base("ProjekteSchritte_Tracking", "ProjekteSchritte_Tracking", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

		#region resource property definitions

		#region tracking resource

        /// <summary>
        /// This property is the version the client last synchronized to, and it is substituted into
        /// the CHANGETABLE query. It is mandatory and cannot be null because CHANGETABLE needs a
        /// concrete version. If the value is older than the table's minimum valid version, the
        /// server rejects the query, so clients check the matching _MinValid_Version resource
        /// first.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,

                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        #endregion

        #endregion   // resource property definitions

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // This is an empty map, so the resource has no child resources. A new instance is
                // returned on every access.
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                // Returning false marks the resource as tied to a Mandant. The query also returns
                // Mandant as part of each change key.
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The keys are read from C rather than TTable, because for deleted rows all TTable
                // columns are NULL and the change-table key is the only way to identify the
                // deleted record.
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, ");
                sb.Append(" C.Projektnummer as SYS_CHANGE_Projektnummer, C.[ID] as SYS_CHANGE_ID, TTable.* ");
                // The $[LAST_SYNCHRONIZATION_VERSION] placeholder is filled from the resource
                // property of the same name, so renaming either one breaks the query. CHANGETABLE
                // returns every row changed after that version, one row per primary key with its
                // latest change.
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKProjekteSchritte, $[LAST_SYNCHRONIZATION_VERSION] ) as C "); 
                // The join must be LEFT, because a deleted step has no row left in
                // KHKProjekteSchritte; an inner join would silently drop every delete ('D') from
                // the feed.
                sb.Append("Left JOIN KHKProjekteSchritte TTable ");
                // The join has to cover the full primary key (Mandant, Projektnummer, ID). If one
                // column were left out, each change would match several rows.
                sb.Append("ON C.Mandant = TTable.Mandant and C.Projektnummer = TTable.Projektnummer and C.[ID] = TTable.[ID]");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }


    /// <summary>
    /// This resource returns one value: the oldest version that change tracking still holds for
    /// dbo.KHKProjekteMitarbeiter. A client whose last synchronization version is below it has to
    /// do a full reload instead of an incremental sync.
    /// </summary>
    public class ProjekteMitarbeiter_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        #region construction

        public ProjekteMitarbeiter_Tracking_MinValid_VersionResource()
            : base("ProjekteMitarbeiter_Tracking_MinValid_Version", "ProjekteMitarbeiter_Tracking_MinValid_Version", true)
        {
            this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
            this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
            this.CanSearch = true;

            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;
        }

        #endregion   // construction


        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The function returns NULL if change tracking is not enabled on the table, or if
                // the object name cannot be resolved.
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKProjekteMitarbeiter')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }


    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: Projektmitarbeitertracking
    /// Table: dbo.ProjekteMitarbeiter_Tracking;
    /// Base table: dbo.KHKProjekteMitarbeiter
	/// </summary>
	public class ProjekteMitarbeiter_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public ProjekteMitarbeiter_TrackingResource()
            : base("ProjekteMitarbeiter_Tracking", "ProjekteMitarbeiter_Tracking", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

		#region resource property definitions

		#region tracking resource

        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,

                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        #endregion

        #endregion   // resource property definitions

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, ");
                sb.Append(" C.Projektnummer as SYS_CHANGE_Projektnummer, C.Mitarbeiternummer as SYS_CHANGE_Mitarbeiternummer, TTable.* ");
                // A change row is returned only for versions newer than the passed value, so
                // passing the version from the previous sync never returns a change twice.
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKProjekteMitarbeiter, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // This is a LEFT join so that deleted staff assignments still appear, with NULL
                // columns from TTable and the key taken from C.
                sb.Append("Left JOIN KHKProjekteMitarbeiter TTable ");
                // The primary key here is Mandant, Projektnummer and Mitarbeiternummer; all three
                // must be joined to get one row per change.
                sb.Append("ON C.Mandant = TTable.Mandant and C.Projektnummer = TTable.Projektnummer and C.Mitarbeiternummer = TTable.Mitarbeiternummer");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }

    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: Mitarbeiter_Tracking
    /// Table: dbo.Mitarbeiter_Tracking;
    /// Base table: dbo.KHKMitarbeiter
	/// </summary>
    public class Mitarbeiter_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Mitarbeiter_TrackingResource()
            : base("Mitarbeiter_Tracking", "Mitarbeiter_Tracking", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

		#region resource property definitions

		#region tracking resource

        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,

                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        #endregion

        #endregion   // resource property definitions

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource
	
		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // SYS_CHANGE_CONTEXT is varbinary, and it is cast to VARCHAR(128) so the feed can
                // carry it as text. Contexts longer than 128 bytes are cut off.
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, C.Nummer as SYS_CHANGE_Nummer, TTable.* ");
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKMitarbeiter, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // This is a LEFT join so that deleted employees still appear in the feed, with
                // only the Mandant and Nummer key columns filled.
                sb.Append("Left JOIN KHKMitarbeiter TTable ");
                sb.Append("ON C.Mandant = TTable.Mandant and C.Nummer = TTable.Nummer ");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }
	//////////////////////////////////////////////////////////////////////////////////

	/// <summary>
    /// Resource: ProjekteZeiterfassung_Tracking_MinValid_Version
    /// Table: ProjekteZeiterfassung_Tracking_MinValid_Version;
    /// Base table: dbo.KHKProjekteZeiterfassung
	/// </summary>
	public class ProjekteZeiterfassung_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public ProjekteZeiterfassung_Tracking_MinValid_VersionResource()
            : base("ProjekteZeiterfassung_Tracking_MinValid_Version", "ProjekteZeiterfassung_Tracking_MinValid_Version", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction


        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The value is the oldest version still valid for time entries; compare it with
                // the client's last synchronization version before querying
                // ProjekteZeiterfassung_Tracking.
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKProjekteZeiterfassung')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }




    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: Projektzeiterfassungtracking
    /// Table: dbo.ProjekteZeiterfassung_Tracking;
    /// Base table: dbo.KHKProjekteZeiterfassung
	/// </summary>
	public class ProjekteZeiterfassung_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public ProjekteZeiterfassung_TrackingResource()
            : base("ProjekteZeiterfassung_Tracking", "ProjekteZeiterfassung_Tracking", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

		#region resource property definitions

		#region tracking resource

        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,

                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        #endregion

        #endregion   // resource property definitions

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, ");
                sb.Append(" C.[ID] as SYS_CHANGE_ID, TTable.* ");
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKProjekteZeiterfassung, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sb.Append("Left JOIN KHKProjekteZeiterfassung TTable ");
                // Time entries are keyed by Mandant and ID only, unlike project steps, which also
                // need Projektnummer.
                sb.Append("ON C.Mandant = TTable.Mandant and C.[ID] = TTable.[ID]");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }

	//////////////////////////////////////////////////////////////////////////////////

	/// <summary>
    /// Resource: Projekte_Tracking_MinValid_Version
    /// Table: Projekte_Tracking_MinValid_Version;
    /// Base table: dbo.KHKProjekte
	/// </summary>
	public class Projekte_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Projekte_Tracking_MinValid_VersionResource()
            : base("Projekte_Tracking_MinValid_Version", "Projekte_Tracking_MinValid_Version", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction


        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The value is the oldest version still valid for projects. If the client's last
                // version is below it, a full reload of projects is required.
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKProjekte')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }




    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: projekttracking
    /// Table: dbo.Projekte_Tracking;
    /// Base table: dbo.KHKProjekte
	/// </summary>
	public class Projekte_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Projekte_TrackingResource()
            : base("Projekte_Tracking", "Projekte_Tracking", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

		#region resource property definitions

		#region tracking resource

        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,

                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        #endregion

        #endregion   // resource property definitions

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, C.Projektnummer as SYS_CHANGE_Projektnummer, TTable.* ");
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKProjekte, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // This is a LEFT join so that deleted projects are reported with NULL data columns
                // instead of being lost.
                sb.Append("Left JOIN KHKProjekte TTable ");
                sb.Append("ON C.Mandant = TTable.Mandant and C.Projektnummer = TTable.Projektnummer ");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }

	//////////////////////////////////////////////////////////////////////////////////

	/// <summary>
    /// Resource: Kostenstellentraeger_Tracking_MinValid_Version
    /// Table: Kostenstellentraeger_Tracking_MinValid_Version;
    /// Base table: dbo.KHKKostenstellen
	/// </summary>
	public class Kostenstellentraeger_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Kostenstellentraeger_Tracking_MinValid_VersionResource()
            : base("Kostenstellentraeger_Tracking_MinValid_Version", "Kostenstellentraeger_Tracking_MinValid_Version", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction


        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The value is the oldest version still valid for cost centres. Note that the
                // resource is named Kostenstellentraeger while the base table is KHKKostenstellen.
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKKostenstellen')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }




    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: Kostenstellentraegertracking
    /// Table: dbo.Kostenstellentraeger_Tracking;
    /// Base table: dbo.KHKKostenstellen
	/// </summary>
	public class Kostenstellentraeger_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Kostenstellentraeger_TrackingResource()
            : base("Kostenstellentraeger_Tracking", "Kostenstellentraeger_Tracking", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

		#region resource property definitions

		#region tracking resource

        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition()
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,

                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        #endregion

        #endregion   // resource property definitions

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, C.KstStelle as SYS_CHANGE_KstStelle, TTable.* ");
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKKostenstellen, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sb.Append("Left JOIN KHKKostenstellen TTable ");
                // Cost centres are keyed by Mandant and KstStelle.
                sb.Append("ON C.Mandant = TTable.Mandant and C.KstStelle = TTable.KstStelle ");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }



    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: Projekteschritttrackingminvalidversion
    /// Table: dbo.ProjekteSchritte_Tracking_MinValid_Version;
    /// Base table: dbo.KHKProjekteSchritte
	/// </summary>
	public class ProjekteSchritte_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public ProjekteSchritte_Tracking_MinValid_VersionResource()
            : base("ProjekteSchritte_Tracking_MinValid_Version", "ProjekteSchritte_Tracking_MinValid_Version", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction


        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The value is the oldest version still valid for project steps, and it pairs with
                // ProjekteSchritte_TrackingResource.
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKProjekteSchritte')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }

    //////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Resource: Mitarbeiter_Tracking_MinValid_Version
    /// Table: Mitarbeiter_Tracking_MinValid_Version;
    /// Base table: dbo.KHKMitarbeiter
	/// </summary>
	public class Mitarbeiter_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Mitarbeiter_Tracking_MinValid_VersionResource()
            : base("Mitarbeiter_Tracking_MinValid_Version", "Mitarbeiter_Tracking_MinValid_Version", true)
		{
			this.CanPost = false;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
			this.CanPut = false;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction


        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // The value is the oldest version still valid for employees, and it pairs with
                // Mitarbeiter_TrackingResource.
                sb.Append("SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKMitarbeiter')) as Tracking_MinValid_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }

	//////////////////////////////////////////////////////////////////////////////////

	/// <summary>
    /// Resource: TrackingCurrentVersion
    /// Table: Tracking_Current_Version;
	/// </summary>
    public class Tracking_Current_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
	{
        #region construction

        public Tracking_Current_VersionResource()
            : base("Tracking_Current_Version", "Tracking_Current_Version", true)
		{
            // This is the only resource that enables POST and PUT; all the tracking and MinValid
            // resources keep them off.
            this.CanPost = true;    // Setting this true only becomes relevant when the client can also actively post, which is not currently supported in VELTEVIK.OL default SData.
            this.CanPut = true;     // Setting this true only becomes relevant when the client can also actively put, which is not currently supported in VELTEVIK.OL default SData.
			this.CanSearch = true;

			this.CanPageIndex = true;
			this.CanPageNext = true;
			this.CanPagePrevious = true;
		}

		#endregion   // construction

        #region ResourceCustomProperty_

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

        #endregion         // ResourceCustomProperty_


        #region IResourceDataSource

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                // This is the database-wide current version. A client reads it before fetching
                // changes and stores it as its next LAST_SYNCHRONIZATION_VERSION, so that changes
                // committed during the fetch are picked up on the following sync.
                sb.Append("SELECT CHANGE_TRACKING_CURRENT_VERSION() as Tracking_Current_Version");
                return sb.ToString();
            }
        }
        #endregion    // IResourceDataSource
    }
}
