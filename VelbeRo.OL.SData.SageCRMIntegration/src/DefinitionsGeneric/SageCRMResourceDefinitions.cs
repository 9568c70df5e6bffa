/*
 * Defines SData resources whose rows come from SQL text and whose schema comes from
 * PropertyDefinition getters. A contact resource reads KHKAnsprechpartner and adds to each row the
 * latest change tracking version of that contact, found through a correlated CHANGETABLE subquery.
 * The other resources come in per-table groups. A feed selects CHANGETABLE(CHANGES ...) since a
 * version supplied through the $[LAST_SYNCHRONIZATION_VERSION] token and left-joins the live
 * table. For most tables a probe returns CHANGE_TRACKING_MIN_VALID_VERSION for the same table. No
 * state is shared: every getter builds a fresh definition, dictionary or query string on each
 * read.
 */
namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGeneric
{
    using VelbeRo.OL.SData.SageCRMIntegration.Helper;
    using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Contact person resource; every row carries the change version of its latest tracked change
    /// so the CRM can tell which contacts moved.
    /// </summary>
    public class AnsprechpartnerResource : AbstractGenericResource
    {
        /// <summary>
        /// The base constructor runs before this body, so the capability flags assigned below
        /// override whatever defaults the base class sets. Every resource in this file follows the
        /// same order: base call first, then flag assignments.
        /// </summary>
        public AnsprechpartnerResource() : base("Ansprechpartner", "Ansprechpartner", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region Mandant
        /// <summary>
        /// Mandant together with Adresse is declared as the unique key, so a lookup needs both.
        /// </summary>
        public Sagede.Shared.SData.Schema.PropertyDefinition Mandant
        {
            get
            {
                // A new PropertyDefinition is created on every read, so a caller that edits the
                // returned object does not affect later reads. Mandant is typed Int16 and marked
                // read-only, so unlike Adresse it has no CanPost flag and is only read, filtered,
                // grouped and sorted.
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "Mandant",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Sagede.Shared.SData.Schema.Relationship.ManyToOne,
                };
            }
        }

        #endregion
        #region Adresse
        public Sagede.Shared.SData.Schema.PropertyDefinition Adresse
        {
            get
            {
                // Adresse is the postable half of the key: CanPost is set and IsReadOnly is not,
                // so a contact can be created with its address number. IsMandatory together with
                // IsNillable false means the schema offers no row without an address.
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "Adresse",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt32Type,
                    CanPost = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true,
                    Relationship = Sagede.Shared.SData.Schema.Relationship.ManyToOne,
                };
            }
        }

        #endregion
        #region SYS_CHANGE_VERSION
        /// <summary>
        /// Computed by the data source query rather than stored in KHKAnsprechpartner, hence
        /// read-only and not postable.
        /// </summary>
        [QueryComputedColumn()]
        public Sagede.Shared.SData.Schema.PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                // The Name is the same text as the alias produced at the end of the subquery in
                // ResourceDataSourceQueryOrTable, and Label repeats it unchanged. Renaming only
                // one of them leaves the other without a counterpart.
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt32Type,
                    TypeName = Sagede.Shared.SData.Schema.BasicType.BasicInt32Type.Name,
                    IsReadOnly = true,
                };
            }
        }
        #endregion

        /// <summary>
        /// Returning an empty dictionary instead of null lets a caller enumerate the result without
        /// a null check. Anything a caller adds is discarded, since the next read builds another
        /// dictionary.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // A new empty dictionary on each read: this resource has no child resources.
                return new Dictionary<string, ParentToChildFields>();
            }
        }

        /// <summary>
        /// False means Mandant is not taken from the request context for this resource.
        /// </summary>
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The query text is rebuilt on every read from fixed fragments. No value from the request
        /// is inserted here, so the string is the same each time.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                // Each appended fragment ends with a space, or the next one begins with a space,
                // so tokens such as the alias SYS_CHANGE_VERSION and the keyword from never run
                // together.
                StringBuilder sbSql = new StringBuilder();
                // Ansp.* puts every column of KHKAnsprechpartner first, and the computed
                // SYS_CHANGE_VERSION follows as the last column of each row.
                sbSql.Append(@"Select Ansp.*, ");
                // The subquery reads the change table from version 0, so it returns the row's
                // latest change version if tracking still holds one; ISNULL turns "no tracked
                // change" into 0, so rows never changed since tracking retention are reported with
                // version 0 rather than NULL.
                sbSql.Append(@"ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKAnsprechpartner, 0) C ");
                // Correlation uses Mandant and Nummer, which must be the tracked primary key of
                // KHKAnsprechpartner; CHANGETABLE CHANGES exposes only the primary key columns, so
                // a different key would fail to bind.
                sbSql.Append(@"where C.Mandant = Ansp.Mandant and C.Nummer = Ansp.Nummer),0) as SYS_CHANGE_VERSION ");
                // The read-uncommitted hint lets the read proceed past locks held by open
                // transactions, so a row can appear with values that are later rolled back.
                sbSql.Append(@" from KHKAnsprechpartner Ansp With(readUncommitted) ");
                // CHANGETABLE CHANGES yields one row per key, so the correlated subquery returns
                // at most one value and stays a valid scalar expression. A correlation that
                // matched several change rows would make SQL Server raise an error. Worked
                // example: a contact changed at version 40 and again at 57 reports 57, and a
                // contact with no row in the change table reports 0.
                return  sbSql.ToString();
            }
        }

    }
}

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    using VelbeRo.OL.SData.SageCRMIntegration.Helper;
    using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Text;
    /// <summary>
    /// Single-value resource holding the oldest change version still available for
    /// KHKAdressenVerweise, read before each incremental pull of AdressenVerweise_Tracking.
    /// </summary>
    public class AdressenVerweise_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        /// <summary>
        /// Post and put are disabled because the value comes from a system function, not from a row
        /// that could be written. Search and paging remain enabled even though the query always
        /// yields exactly one row.
        /// </summary>
        public AdressenVerweise_Tracking_MinValid_VersionResource()
               : base("AdressenVerweise_Tracking_MinValid_Version", "AdressenVerweise_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
		
		/// <summary>
		/// An empty dictionary is returned on each read, so the probe declares no parent-to-child
		/// field mappings.
		/// </summary>
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The SELECT has no FROM clause, so it returns exactly one row with the single column
        /// Tracking_MinValid_Version, however many rows KHKAdressenVerweise holds.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // The caller compares its stored last version with this value; if the stored
                // version is lower, changes were purged by retention and the incremental feed can
                // no longer be trusted, so a full reload is needed. The result is NULL when change
                // tracking is not enabled on the table.
                sbSql.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKAdressenVerweise')) as Tracking_MinValid_Version");

                // No placeholder token appears in this text, so unlike the feed resources this
                // query needs no parameter value before it runs.
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for KHKAdressenVerweise since a given version, keyed by Mandant, Adresse,
    /// Verweis, Kategorie and Funktion.
    /// </summary>
    public class AdressenVerweise_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        /// <summary>
        /// Post and put are off because rows are produced by CHANGETABLE joined to the live table.
        /// They describe changes rather than records that could be written back.
        /// </summary>
        public AdressenVerweise_TrackingResource()
               : base("AdressenVerweise_Tracking", "AdressenVerweise_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region LAST_SYNCHRONIZATION_VERSION
        /// <summary>
        /// Parameter property supplying the version that is substituted into the query; it is Int64
        /// because change tracking versions are bigint.
        /// </summary>
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                // The definition is mandatory and not nillable, so the feed is defined only
                // together with a concrete version. Its Name is spelled exactly like the token
                // inside $[...] in the query text below.
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Result columns come in a fixed order: the three change metadata columns, then the five
        /// SYS_CHANGE_ key copies, then every column of KHKAdressenVerweise through TTable.*.
        /// </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // SYS_CHANGE_OPERATION holds I, U or D, and SYS_CHANGE_CREATION_VERSION holds the
                // version of the insert. Worked example with version 120 supplied: a key inserted
                // at 121 and updated at 125 comes back once, with operation I, creation version
                // 121 and version 125. This is because the change table reports the net effect
                // since the given version.
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // The key columns are renamed with a SYS_CHANGE_ prefix because TTable.* returns
                // columns of the same names, and on deletes only these aliased copies hold the
                // key.
                sbSql.Append(@"C.Mandant as SYS_CHANGE_Mandant, C.Adresse as SYS_CHANGE_Adresse, ");
                sbSql.Append(@"C.Verweis as SYS_CHANGE_Verweis, C.Kategorie as SYS_CHANGE_Kategorie, ");
                sbSql.Append(@"C.Funktion as SYS_CHANGE_Funktion, ");
                // TTable.* comes last, so for inserts and updates each key value appears twice:
                // once under its SYS_CHANGE_ alias and once under its own name. The two copies are
                // equal whenever the join matched.
                sbSql.Append(@"TTable.* ");
                // $[LAST_SYNCHRONIZATION_VERSION] is replaced with the caller's last synchronised
                // version before execution; CHANGETABLE then returns one row per key changed after
                // that version, carrying only the latest operation for each key.
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKAdressenVerweise, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // A left join keeps change rows whose source row no longer exists, so deletes
                // (operation D) arrive with all TTable columns NULL and only the SYS_CHANGE_ key
                // columns filled.
                sbSql.Append(@"Left JOIN KHKAdressenVerweise TTable ");
                // The join must cover the complete primary key of KHKAdressenVerweise; leaving out
                // a column would pair one change with several rows.
                sbSql.Append(@"ON C.Mandant = TTable.Mandant and C.Adresse = TTable.Adresse ");
                sbSql.Append(@"and C.Verweis = TTable.Verweis and C.Kategorie = TTable.Kategorie ");
                // This condition completes the join on all five key columns. The query has no
                // WHERE or ORDER BY clause, so rows come back in whatever order SQL Server
                // chooses.
                sbSql.Append(@"and C.Funktion = TTable.Funktion ");

                 return sbSql.ToString();
            }
        }
    }
}

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    using VelbeRo.OL.SData.SageCRMIntegration.Helper;
    using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Text;
    /// <summary>
    /// Change feed for KHKBankverbindungenD since the version given in
    /// LAST_SYNCHRONIZATION_VERSION.
    /// </summary>
    public class BankverbindungenD_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        /// <summary>
        /// Post and put are enabled here and in the matching bank account probe. Every other feed
        /// and probe in this namespace sets both to false, while search and paging are enabled as
        /// elsewhere.
        /// </summary>
        public BankverbindungenD_TrackingResource()
               : base("BankverbindungenD_Tracking", "BankverbindungenD_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                // This is the same definition as in every other feed of the file: an Int64 version
                // that is read-only, mandatory, non-nillable and marked as unique key. Each class
                // builds its own copy rather than sharing one.
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // Only ID is copied under a SYS_CHANGE_ alias, since it is the whole key used by
                // the join below. For rows that still exist, SYS_CHANGE_ID equals TTable.ID.
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                sbSql.Append(@"C.ID as SYS_CHANGE_ID, ");
                sbSql.Append(@"TTable.* ");
                // CHANGETABLE binds only key columns of the tracked table; KHKBankverbindungenD is
                // keyed by ID alone, so ID is the only key returned.
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKBankverbindungenD, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sbSql.Append(@"Left JOIN KHKBankverbindungenD TTable ");
                // The left join keeps deleted rows; for them only SYS_CHANGE_ID identifies the
                // removed bank account.
                sbSql.Append(@"ON C.ID = TTable.ID ");
                    
                // Worked example: if bank account 7 was deleted after the given version, its row
                // has operation D, SYS_CHANGE_ID 7, and NULL in TTable.ID and every other bank
                // column. Consumers must therefore read the key from SYS_CHANGE_ID.
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Oldest change version still kept for KHKBankverbindungenD; a stored sync version below it
    /// means the bank account feed has gaps.
    /// </summary>
    public class BankverbindungenD_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public BankverbindungenD_Tracking_MinValid_VersionResource()
               : base("BankverbindungenD_Tracking_MinValid_Version", "BankverbindungenD_Tracking_MinValid_Version", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // Worked example: suppose this probe returns a minimum of 150. A stored version of
                // 100 lies below it, so changes between 100 and 150 may already be missing from
                // the feed. A stored version of 200 lies above it and can be read incrementally.
                sbSql.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKBankverbindungenD')) as Tracking_MinValid_Version");

                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Oldest change version still kept for KHKPreislistenArtikel.
    /// </summary>
    public class PreislistenArtikel_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public PreislistenArtikel_Tracking_MinValid_VersionResource()
               : base("PreislistenArtikel_Tracking_MinValid_Version", "PreislistenArtikel_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // OBJECT_ID resolves dbo.KHKPreislistenArtikel in the current database. If no such
                // table exists it yields NULL, and the result column is NULL as well.
                sbSql.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKPreislistenArtikel')) as Tracking_MinValid_Version");

                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for price list items since the given version.
    /// </summary>
    public class PreislistenArtikel_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public PreislistenArtikel_TrackingResource()
               : base("PreislistenArtikel_Tracking", "PreislistenArtikel_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // The column layout matches the bank account feed: change metadata, then
                // SYS_CHANGE_ID, then every KHKPreislistenArtikel column.
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                sbSql.Append(@"C.ID as SYS_CHANGE_ID, ");
                sbSql.Append(@"TTable.* ");
                // KHKPreislistenArtikel is tracked by ID only, so no Mandant column is available
                // from the change table here, unlike the price list header feed.
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKPreislistenArtikel, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sbSql.Append(@"Left JOIN KHKPreislistenArtikel TTable ");
                // ID alone forms the join, so each change row matches at most one price list item.
                // Rows whose item is gone keep NULL in every TTable column.
                sbSql.Append(@"ON C.ID = TTable.ID ");
                    
                // Worked example with version 300 supplied: an item updated at 305 and again at
                // 310 yields one row, with operation U and version 310. It carries the item's
                // current values rather than those at 305.
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for price list headers; rows with operation D have NULL in all TTable columns.
    /// </summary>
    public class Preislisten_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Preislisten_TrackingResource()
               : base("Preislisten_Tracking", "Preislisten_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // Both key columns are copied under SYS_CHANGE_ aliases, so a deleted price list
                // is still identified by SYS_CHANGE_Mandant together with SYS_CHANGE_ID.
                sbSql.Append(@"C.Mandant as SYS_CHANGE_Mandant, C.ID as SYS_CHANGE_ID, ");
                sbSql.Append(@"TTable.* ");
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKPreislisten, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sbSql.Append(@"Left JOIN KHKPreislisten TTable ");
                // Price lists are joined on Mandant and ID, so the tracked primary key of
                // KHKPreislisten must be exactly these two columns.
                sbSql.Append(@"ON C.Mandant = TTable.Mandant and C.ID = TTable.ID ");
                    
                // The ON clause is the last fragment, so nothing filters the rows beyond what
                // CHANGETABLE returns. Every change since the supplied version appears, for all
                // Mandant values.
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Oldest change version still kept for KHKPreislisten.
    /// </summary>
    public class Preislisten_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Preislisten_Tracking_MinValid_VersionResource()
               : base("Preislisten_Tracking_MinValid_Version", "Preislisten_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // The table named in OBJECT_ID is the one read by the Preislisten feed. Probe and
                // feed must name the same table for a comparison of their versions to mean
                // anything.
                sbSql.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKPreislisten')) as Tracking_MinValid_Version");

                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for article variants since the given version.
    /// </summary>
    public class ArtikelVarianten_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelVarianten_TrackingResource()
               : base("ArtikelVarianten_Tracking", "ArtikelVarianten_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // Three key columns are copied under SYS_CHANGE_ aliases, one for each join
                // condition below.
                sbSql.Append(@"C.Mandant as SYS_CHANGE_Mandant, C.Artikelnummer as SYS_CHANGE_Artikelnummer, ");
                sbSql.Append(@"C.AuspraegungID as SYS_CHANGE_AuspraegungID, ");
                sbSql.Append(@"TTable.* ");
                // The text stays invalid T-SQL until the $[...] token is replaced with a number,
                // so it cannot be run as returned.
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKArtikelVarianten, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sbSql.Append(@"Left JOIN KHKArtikelVarianten TTable ");
                // Article variants are matched on Mandant, Artikelnummer and AuspraegungID; all
                // three must form the tracked primary key.
                sbSql.Append(@"ON C.Mandant = TTable.Mandant and C.Artikelnummer = TTable.Artikelnummer ");
                sbSql.Append(@"and C.AuspraegungID = TTable.AuspraegungID ");
                    
                // Worked example: a variant deleted after the supplied version comes back with
                // operation D and the three SYS_CHANGE_ key columns filled. Mandant,
                // Artikelnummer, AuspraegungID and every other TTable column are NULL.
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for bills of material since the given version.
    /// </summary>
    public class ArtikelStueckliste_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelStueckliste_TrackingResource()
               : base("ArtikelStueckliste_Tracking", "ArtikelStueckliste_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // Four key columns are copied with the SYS_CHANGE_ prefix, so a deleted bill of
                // material element stays identifiable by Mandant, Stueckliste, Element and
                // AuspraegungID.
                sbSql.Append(@"C.Mandant as SYS_CHANGE_Mandant, C.Stueckliste as SYS_CHANGE_Stueckliste, ");
                sbSql.Append(@"C.Element as SYS_CHANGE_Element, ");
                sbSql.Append(@"C.AuspraegungID as SYS_CHANGE_AuspraegungID, ");
                sbSql.Append(@"TTable.* ");
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKArtikelStueckliste, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // A left join again, so a deleted element still yields a row. An inner join would
                // drop deletes from the feed entirely.
                sbSql.Append(@"Left JOIN KHKArtikelStueckliste TTable ");
                // Bill of material rows are identified by Mandant, Stueckliste, Element and
                // AuspraegungID; each change row maps to at most one current row only while that
                // is the full key.
                sbSql.Append(@"ON C.Mandant = TTable.Mandant and C.Stueckliste = TTable.Stueckliste ");
                sbSql.Append(@"and C.Element = TTable.Element ");
                sbSql.Append(@"and C.AuspraegungID = TTable.AuspraegungID ");
                    
                // Worked example with version 500 supplied: an element updated at 505 and then
                // deleted at 520 appears once, with operation D and version 520.
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Oldest change version still kept for KHKArtikelVarianten.
    /// </summary>
    public class ArtikelVarianten_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelVarianten_Tracking_MinValid_VersionResource()
               : base("ArtikelVarianten_Tracking_MinValid_Version", "ArtikelVarianten_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // Names dbo.KHKArtikelVarianten, the table read by
                // ArtikelVarianten_TrackingResource. The value bounds the versions from which that
                // feed can still report every change.
                sbSql.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelVarianten')) as Tracking_MinValid_Version");

                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Oldest change version still kept for KHKArtikelStueckliste.
    /// </summary>
    public class ArtikelStueckliste_Tracking_MinValid_VersionResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelStueckliste_Tracking_MinValid_VersionResource()
               : base("ArtikelStueckliste_Tracking_MinValid_Version", "ArtikelStueckliste_Tracking_MinValid_Version", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                // The same single-row probe as for the variants, pointed at
                // dbo.KHKArtikelStueckliste, the table behind ArtikelStueckliste_TrackingResource.
                sbSql.Append(@"SELECT CHANGE_TRACKING_MIN_VALID_VERSION(OBJECT_ID('dbo.KHKArtikelStueckliste')) as Tracking_MinValid_Version");

                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for articles since the given version.
    /// </summary>
    public class Artikel_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Artikel_TrackingResource()
               : base("Artikel_Tracking", "Artikel_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // Only Mandant and Artikelnummer are aliased, since those two columns form the
                // join to KHKArtikel below.
                sbSql.Append(@"C.Mandant as SYS_CHANGE_Mandant, C.Artikelnummer as SYS_CHANGE_Artikelnummer, ");
                sbSql.Append(@"TTable.* ");
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKArtikel, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sbSql.Append(@"Left JOIN KHKArtikel TTable ");
                // Articles are matched on Mandant and Artikelnummer; a deleted article shows up
                // with only the SYS_CHANGE_ columns set.
                sbSql.Append(@"ON C.Mandant = TTable.Mandant and C.Artikelnummer = TTable.Artikelnummer ");
                    
                return sbSql.ToString();
            }
        }
    }
    /// <summary>
    /// Change feed for article groups since the given version.
    /// </summary>
    public class ArtikelGruppen_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelGruppen_TrackingResource()
               : base("ArtikelGruppen_Tracking", "ArtikelGruppen_Tracking", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        #region OhnePositionen

        #endregion
        #region OhnePositionenVerknuepfungen

        #endregion
        #region OhnePositionenVerknuepfungenDetails
        #endregion
        #region LAST_SYNCHRONIZATION_VERSION
        public Sagede.Shared.SData.Schema.PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new Sagede.Shared.SData.Schema.PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = Sagede.Shared.SData.Schema.BasicType.BasicInt64Type,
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
		
		public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append(@"Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // Four key columns are aliased, covering Artikelgruppe together with
                // Hauptartikelgruppe and VaterArtikelgruppe. A deleted group is therefore
                // identified by the whole key, not by its group number alone.
                sbSql.Append(@"C.Mandant as SYS_CHANGE_Mandant, C.Artikelgruppe as SYS_CHANGE_Artikelgruppe, ");
                sbSql.Append(@"C.Hauptartikelgruppe as SYS_CHANGE_Hauptartikelgruppe, ");
                sbSql.Append(@"C.VaterArtikelgruppe as SYS_CHANGE_VaterArtikelgruppe, ");
                sbSql.Append(@"TTable.* ");
                sbSql.Append(@"from CHANGETABLE(CHANGES dbo.KHKArtikelGruppen, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // The left join keeps group changes that have no matching current row. A row with
                // NULL TTable columns may mean a delete or an unmatched key, and
                // SYS_CHANGE_OPERATION tells the two apart.
                sbSql.Append(@"Left JOIN KHKArtikelGruppen TTable ");
                // Article groups are keyed by Mandant, Artikelgruppe, Hauptartikelgruppe and
                // VaterArtikelgruppe; an equality join on VaterArtikelgruppe never matches when
                // that column is NULL, so such a row would come back as if deleted.
                sbSql.Append(@"ON C.Mandant = TTable.Mandant and C.Artikelgruppe = TTable.Artikelgruppe ");
                sbSql.Append(@"and C.Hauptartikelgruppe = TTable.Hauptartikelgruppe ");
                sbSql.Append(@"and C.VaterArtikelgruppe = TTable.VaterArtikelgruppe ");
                    
                // Worked example with version 700 supplied: a group changed at version 710 appears
                // with operation U and version 710. Its other columns come from the current row,
                // so consumers see only the latest values.
                return sbSql.ToString();
            }
        }
    }
}
