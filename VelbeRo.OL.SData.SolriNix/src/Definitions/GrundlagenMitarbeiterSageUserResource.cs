/*
 * Exposes the user tables as a read-only, searchable and pageable SData resource whose rows come
 * from a derived-table SQL query. The constructor sets the capability flags, and
 * SYS_CHANGE_VERSION declares the computed integer column that the query adds. No child resources
 * are declared.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class GrundlagenMitarbeiterSageUserResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// The column is read-only and closed to put and post because the change-tracking subquery
        /// computes its value rather than reading a stored column. Each get returns a fresh
        /// definition.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION",
                    Label = "SYS_CHANGE_VERSION",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        public GrundlagenMitarbeiterSageUserResource()
            : base("GrundlagenMitarbeiterSageUser", "GrundlagenMitarbeiterSageUser", true) // Einstiegspunkt = TRUE!!!
        {
            // Post and put are switched off, while search and all three paging modes stay on.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get { return new Dictionary<string, ParentToChildFields> {}; }
        }

        public bool IsMandantInDependedTAN
        {
            get { return true; }
        }
        
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var dbquery = new StringBuilder();
                // DisplayName falls back to UserName when the history row holds null.
                dbquery.Append("(Select TU.UserName, IsNull(TUH.DisplayName, TU.UserName) AS DisplayName, TU.Description, ");
                // Change tracking is matched on UserName alone. A user with no tracked change
                // since version 0 gets 0 through ISNULL.
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.USysSecurityUser, 0) C ");
                dbquery.Append("where C.UserName = TU.UserName),0) as SYS_CHANGE_VERSION ");
                // The inner join drops any user that has no matching row in
                // USysSecurityUserHistory. The ReadUncommitted hints read without waiting on
                // locks, so uncommitted rows can appear.
                dbquery.Append("from USysSecurityUser TU With(ReadUncommitted) Inner Join USysSecurityUserHistory TUH With(ReadUncommitted) ");
                dbquery.Append("ON TU.UserName = TUH.UserName ");
                dbquery.Append(")");
                return dbquery.ToString();
            }
        }
    }
}
