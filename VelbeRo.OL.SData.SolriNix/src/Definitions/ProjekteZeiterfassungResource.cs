/*
 * Serves KHKProjekteZeiterfassung as a read-only resource. Post and put are off, while search and
 * paging stay on. It has no children of its own and adds only the change-version column to the
 * table's columns. ProjekteSchritteResource lists it as a child linked by Projektnummer, Mandant
 * and SchrittID.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class ProjekteZeiterfassungResource : AbstractGenericResource, IResourceDataSource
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

        public ProjekteZeiterfassungResource()
            : base("ProjekteZeiterfassung", "ProjekteZeiterfassung", true) // Einstiegspunkt = TRUE!!!
        {
            // Together with CanPut below, this leaves the resource readable and searchable but
            // closed to creating or changing entries.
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
            get { return false; }
        }
        
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var dbquery = new StringBuilder();
                dbquery.Append("(Select ProjZeit.*, ");
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekteZeiterfassung, 0) C ");
                // Change rows are matched on Mandant plus ID only, without Projektnummer. ID
                // therefore has to be unique within a Mandant for the scalar subquery to return at
                // most one row.
                dbquery.Append("where C.Mandant = ProjZeit.Mandant and C.[ID] = ProjZeit.[ID]),0) as SYS_CHANGE_VERSION ");
                dbquery.Append(" from KHKProjekteZeiterfassung ProjZeit With(readUncommitted) ) ");
                return dbquery.ToString();
            }
        }
    }
}
