/*
 * Describes a change-tracking resource over KHKBankverbindungenD. Its query joins SQL Server
 * CHANGETABLE rows, for IDs changed after a client version, to the present table rows, and an
 * Int64 property named like the query's $[...] token is exposed. The resource is registered as
 * BankverbindungenD, without the _Tracking suffix the sibling resources use.
 */
using System.Collections.Generic;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using System.Text;
using Sagede.Shared.SData.Schema;

namespace garvitra.dev.SData.OLSageCRMIntegration.Definitions
{

    public class BankverbindungenD_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {

        /// <summary>
        /// The resource name passed here is BankverbindungenD, so that is the name clients see for
        /// this tracking resource.
        /// </summary>
        public BankverbindungenD_TrackingResource()
            : base("BankverbindungenD", "BankverbindungenD", true)
        {

            // Base-class flags for post, put, search and the three paging modes.
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

		#region IResourceDefinition Members

		/// <summary>
		/// A new definition is created per get. Int64 matches the bigint change-tracking version,
		/// and the name matches the token in the query.
		/// </summary>
		public PropertyDefinition LAST_SYNCHRONIZATION_VERSION { get { return new PropertyDefinition { Name = "LAST_SYNCHRONIZATION_VERSION", Label = "LAST_SYNCHRONIZATION_VERSION", Type = BasicType.BasicInt64Type, IsReadOnly = true, IsMandatory = true, IsUniqueKey = true, CanGet = true, IsNillable = false, CanFilter = true, CanGroup = true, CanSort = true }; } }
		

        /// <summary>
        /// Parent Child Resources.
        /// </summary>
        /// <value>Childresourcesparenttochildfields as a Dictionary`2&lt;String,ParentToChildFields&gt;.</value>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {

                // An empty dictionary on each call, meaning no child resources.
                return new Dictionary<string, ParentToChildFields>
                    {
                        
                        
                    };

                
            }
        }
        #endregion

        #region IResourceDataSource Member

        /// <summary>
        /// Table or Query that should be returned by the resource
        /// </summary>
        /// <value>Resourcedatasourcequeryortable as a String.</value>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sqlslect = new StringBuilder();

                

                sqlslect.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // ID is aliased as SYS_CHANGE_ID because TTable.* also has an ID column. For a
                // deletion, only SYS_CHANGE_ID still holds the key.
                sqlslect.Append("C.ID as SYS_CHANGE_ID, ");
                sqlslect.Append("TTable.* ");
                // Returns one row per ID changed after the given version, with its latest version
                // and operation. The token must be replaced before the text is run.
                sqlslect.Append("from CHANGETABLE(CHANGES dbo.KHKBankverbindungenD, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // A left join is used so that deleted IDs still come back, with NULL TTable
                // columns.
                sqlslect.Append("Left JOIN KHKBankverbindungenD TTable ");
                sqlslect.Append("ON C.ID = TTable.ID ");

                return sqlslect.ToString();
            }
        }

        #endregion

    }
}
