/*
 * Provides the change-tracking feed of dbo.KHKKontokorrent, keyed by Mandant and Kto. The
 * constructor turns on posting, putting, search and paging. ResourceDataSourceQueryOrTable returns
 * a query whose starting version is the $[LAST_SYNCHRONIZATION_VERSION] token, which the Int64
 * property of that name describes.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class Kontokorrent_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Kontokorrent_TrackingResource()
            : base("Kontokorrent_Tracking", "Kontokorrent_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// A fresh definition is returned on every get. It is a read-only, non-nillable Int64 key
        /// that can be filtered, grouped and sorted.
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
        /// This resource has no child links, so each call returns a new, empty dictionary.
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
                // SYS_CHANGE_Mandant and SYS_CHANGE_Kto keep the account key available when the
                // account was deleted and TTable.* is therefore NULL.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, c.Kto as SYS_CHANGE_Kto, TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKKontokorrent, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKKontokorrent TTable ");
                // The join uses both key columns. With 500 as the starting version and one account
                // changed at 503 and another at 507, the query returns two rows, one per key, each
                // with its own SYS_CHANGE_VERSION.
                query.Append("ON C.Mandant =  TTable.Mandant and C.Kto = TTable.Kto ");
                return query.ToString();
            }
        }
    }
}
