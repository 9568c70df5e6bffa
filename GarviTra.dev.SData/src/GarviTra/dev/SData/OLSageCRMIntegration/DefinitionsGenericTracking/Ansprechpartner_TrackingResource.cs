/*
 * Exposes the change-tracking feed of dbo.KHKAnsprechpartner as a resource. The constructor opens
 * it to posting, putting, search and paging. ResourceDataSourceQueryOrTable supplies a query that
 * lists each row changed since a given version. That version enters the text as the token
 * $[LAST_SYNCHRONIZATION_VERSION], which has the same name as the Int64 property declared here.
 * The token must be replaced by a number before SQL Server can run the query.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class Ansprechpartner_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Ansprechpartner_TrackingResource()
            : base("Ansprechpartner_Tracking", "Ansprechpartner_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A new definition is built on each get. Int64 matches the bigint version numbers that
        /// change tracking hands out. The property is a read-only, non-nillable key that can be
        /// filtered and sorted.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition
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
        /// <summary>
        /// This resource has no child resources, so each get returns a new, empty dictionary.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }
        /// <summary>
        /// Returns a constant false for this resource.
        /// </summary>
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;;
            }
        }
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();
                // The key columns from C get a SYS_CHANGE_ prefix so they do not clash with the
                // Mandant and Nummer columns that TTable.* also returns. For a deleted contact the
                // left join finds no row, so every TTable column is NULL and only these prefixed
                // keys identify what was removed.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, C.Nummer as SYS_CHANGE_Nummer, TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKAnsprechpartner, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKAnsprechpartner TTable ");
                query.Append("ON C.Mandant = TTable.Mandant and C.Nummer = TTable.Nummer ");
                return query.ToString();
            }
        }
    }
}
