/*
 * Serves KHKProjekteMitarbeiter, whose rows are identified by Mandant, Projektnummer and
 * Mitarbeiternummer. Override attributes flag Projektnummer and Mitarbeiternummer as mandatory
 * unique-key parts, and the change-tracking subquery matches on those two columns plus Mandant.
 * The resource is open to post, put, search and paging and declares no children. ProjekteResource
 * lists it as a child linked by Projektnummer and Mandant.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class ProjekteMitarbeiterResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Both this property and Mitarbeiternummer carry IsUniqueKey. Together with Mandant they
        /// form the key that the change-tracking subquery matches on.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsUniqueKey = true, IsNillable = false)]
        public PropertyDefinition Projektnummer { get { return new PropertyDefinition { }; } }

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsUniqueKey = true, IsNillable = false)]
        public PropertyDefinition Mitarbeiternummer { get { return new PropertyDefinition { }; } }        

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SYS_CHANGE_VERSION", 
                    Label = "SYS_CHANGE_VERSION", 
                    CanPut = true, 
                    CanPost = true, 
                    CanGet = true, 
                    Type = BasicType.BasicInt32Type,
                    TypeName = BasicType.BasicInt32Type.Name,
                    IsReadOnly = true
                };
            }
        }

        public ProjekteMitarbeiterResource()
            : base("ProjekteMitarbeiter", "ProjekteMitarbeiter", true)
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
                dbquery.Append("(Select Proj.*, ");
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekteMitarbeiter, 0) C ");
                // The three-column match mirrors that key. Matching on fewer columns could let the
                // scalar subquery return more than one row, which SQL Server rejects at run time.
                dbquery.Append("where C.Mandant = Proj.Mandant and C.Projektnummer = Proj.Projektnummer and C.Mitarbeiternummer = Proj.Mitarbeiternummer),0) as SYS_CHANGE_VERSION ");
                dbquery.Append(" from KHKProjekteMitarbeiter Proj With(readUncommitted) )");
                return dbquery.ToString();
            }
        }
    }
}
