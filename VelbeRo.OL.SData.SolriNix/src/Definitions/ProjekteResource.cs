/*
 * Serves KHKProjekte and acts as the parent of two child collections. ProjekteSchritte and
 * ProjekteMitarbeiter are relationship properties. ChildResourcesParentToChildFields pairs each of
 * those names with the fields Projektnummer and Mandant, which link a project row to its child
 * rows. Override attributes make Matchcode and Auftraggeber mandatory and non-nillable, and the
 * query adds a change-version column per project.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class ProjekteResource : AbstractGenericResource, IResourceDataSource
    {
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Matchcode { get { return new PropertyDefinition { }; } }

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Auftraggeber { get { return new PropertyDefinition { }; } }        

        /// <summary>
        /// The Name string here is the same string used as a key in
        /// ChildResourcesParentToChildFields, so keep the two in step when renaming either.
        /// </summary>
        [Helper.Relationship(Sagede.Shared.SData.Schema.Relationship.Child)]
        public PropertyDefinition ProjekteSchritte
        {
            get { return new PropertyDefinition {Name = "ProjekteSchritte", Label = "ProjekteSchritte", CanPut = true, CanPost = true, CanGet = true, Relationship = Sagede.Shared.SData.Schema.Relationship.Child, IsCollection = true}; }
        }

        [Helper.Relationship(Sagede.Shared.SData.Schema.Relationship.Child)]
        public PropertyDefinition ProjekteMitarbeiter
        {
            // This is also a key in ChildResourcesParentToChildFields. Its child,
            // ProjekteMitarbeiterResource, carries Projektnummer as part of its own key.
            get { return new PropertyDefinition {Name = "ProjekteMitarbeiter", Label = "ProjekteMitarbeiter", CanPut = true, CanPost = true, CanGet = true, Relationship = Sagede.Shared.SData.Schema.Relationship.Child, IsCollection = true}; }
        }        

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

        public ProjekteResource() : base("Projekte", "Projekte", true)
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
            // A new dictionary is built on every get, and both children are linked by
            // Projektnummer and Mandant. A duplicate key in this initializer would throw
            // ArgumentException when the property is read.
            get { return new Dictionary<string, ParentToChildFields> { { "ProjekteSchritte", new ParentToChildFields { "Projektnummer", "Mandant" } }, { "ProjekteMitarbeiter", new ParentToChildFields { "Projektnummer", "Mandant" } }  }; }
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
                // Like the other resources this query is wrapped in parentheses so that it
                // can be used as a derived table.
                dbquery.Append("(Select Proj.*, ");
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekte, 0) C ");
                // Change rows are matched on Mandant plus Projektnummer. A project with no tracked
                // change gets 0.
                dbquery.Append("where C.Mandant = Proj.Mandant and C.Projektnummer = Proj.Projektnummer),0) as SYS_CHANGE_VERSION ");
                dbquery.Append(" from KHKProjekte Proj With(readUncommitted)) ");
                return dbquery.ToString();
            }
        }
    }
}
