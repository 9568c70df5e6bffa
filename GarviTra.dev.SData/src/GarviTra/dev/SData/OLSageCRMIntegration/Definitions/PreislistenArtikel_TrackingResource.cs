/*
 * Describes a change-tracking resource over KHKPreislistenArtikel. Its query left-joins SQL Server
 * CHANGETABLE rows, for IDs changed after a client-given version, to the current rows. An Int64
 * LAST_SYNCHRONIZATION_VERSION property shares its name with the $[...] token in the query. The
 * query string is rebuilt on each read, and there are no child resources.
 */
using System.Collections.Generic;
using garvitra.dev.SData.OLSageCRMIntegration.Helper;
using System.Text;
using Sagede.Shared.SData.Schema;

namespace garvitra.dev.SData.OLSageCRMIntegration.Definitions
{

    public class PreislistenArtikel_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {

        public PreislistenArtikel_TrackingResource()
            : base("PreislistenArtikel_Tracking", "PreislistenArtikel_Tracking", true)
        {

            // Base-class flags that enable post, put, search and index, next and previous paging.
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

		#region IResourceDefinition Members

		/// <summary>
		/// A new definition is built on every get. It is typed Int64 for the bigint version, and
		/// its name equals the query token.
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

                // A new empty dictionary, so there are no child resources.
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
                // ID is aliased because TTable.* also contains ID. The alias keeps the key
                // readable when the joined row is missing.
                sqlslect.Append("C.ID as SYS_CHANGE_ID, ");
                sqlslect.Append("TTable.* ");
                // One row is returned per changed ID. For example, with the token set to 7, an ID
                // that existed before 7 and was changed at 9 and at 12 appears once, with version
                // 12. The $[...] token must be replaced before the text is run.
                sqlslect.Append("from CHANGETABLE(CHANGES dbo.KHKPreislistenArtikel, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                // A left join is used because deleted IDs have no current row and would be lost
                // with an inner join. Their TTable columns are NULL.
                sqlslect.Append("Left JOIN KHKPreislistenArtikel TTable ");
                sqlslect.Append("ON C.ID = TTable.ID ");

                return sqlslect.ToString();
            }
        }

        #endregion

    }
}
