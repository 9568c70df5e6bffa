/*
 * Serves KHKMitarbeiter as a resource that is open to post, put, search and paging. It is limited
 * to rows whose Aktiv column equals -1. The query passes all table columns through and adds
 * SYS_CHANGE_VERSION, which the matching property declares as a read-only integer.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class MitarbeiterResource : AbstractGenericResource, IResourceDataSource
    {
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

        public MitarbeiterResource()
            : base("Mitarbeiter", "Mitarbeiter", true)
        {
            CanPost = true;
            CanPut = true;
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
            get { return false; }
        }
        
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var dbquery = new StringBuilder();
                dbquery.Append("(Select M.*, ");
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKMitarbeiter, 0) C ");
                // Change rows are matched on Mandant plus Nummer. Rows without a tracked change
                // get 0.
                dbquery.Append("where C.Mandant = M.Mandant and C.Nummer = M.Nummer),0) as SYS_CHANGE_VERSION ");
                // The filter sits inside the derived table, so reads through this resource never
                // return rows with any other Aktiv value, including null.
                dbquery.Append(" from KHKMitarbeiter M With(readUncommitted) Where M.Aktiv = -1 )");
                return dbquery.ToString();
            }
        }
    }
}
