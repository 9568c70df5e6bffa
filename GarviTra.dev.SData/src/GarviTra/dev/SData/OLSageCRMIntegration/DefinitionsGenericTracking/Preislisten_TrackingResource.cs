/*
 * Exposes the change-tracking feed of dbo.KHKPreislisten, keyed by Mandant and ID.
 * ResourceDataSourceQueryOrTable builds SQL around the $[LAST_SYNCHRONIZATION_VERSION] token,
 * which must become a number before the query runs. The Int64 property
 * LAST_SYNCHRONIZATION_VERSION describes that value. The constructor opens posting, putting,
 * search and paging.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class Preislisten_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Preislisten_TrackingResource()
            : base("Preislisten_Tracking", "Preislisten_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// Each get yields a new, read-only, non-nillable Int64 key definition.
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
                // Selects the change metadata for every price list changed after the starting
                // version.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // Mandant and ID from C are prefixed so they stay separate from TTable's own
                // columns and remain set for deleted price lists.
                query.Append("C.Mandant as SYS_CHANGE_Mandant, C.ID as SYS_CHANGE_ID, ");
                query.Append("TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKPreislisten, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKPreislisten TTable ");
                // Both key columns are matched. Starting at version 7, a price list updated at 9
                // and another deleted at 12 give two rows: the first has TTable filled, the second
                // has TTable NULL.
                query.Append("ON C.Mandant = TTable.Mandant and C.ID = TTable.ID ");
                return query.ToString();
            }
        }
    }
}
