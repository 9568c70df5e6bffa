/*
 * Describes projects from KHKProjekte as a writable generic resource. It is the parent of two
 * child collections, ProjekteSchritte and ProjekteMitarbeiter, each declared as a Complex,
 * collection-valued property. ChildResourcesParentToChildFields names the fields, Projektnummer
 * and Mandant, that tie child rows to a project. ResourceDataSourceQueryOrTable returns every
 * project column plus a computed SYS_CHANGE_VERSION.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

        /// <summary>
        /// Auflistung aller Projekte
        /// </summary>
    public class ProjekteResource  : AbstractGenericResource, IResourceDataSource
    { 
        public ProjekteResource() 
          : base("Projekte",  "Projekte", true)
        {
            // Post and Put are on, in contrast to the read-only user and time-entry listings.
            CanPost = true;  
            CanPut = true;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]   
        public PropertyDefinition Matchcode   
        {  
            // The attribute alone makes Matchcode mandatory and non-nillable; the getter
            // contributes an empty definition.
            get { return new PropertyDefinition(); }  
        }
        
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]   
        public PropertyDefinition Auftraggeber   
        {  
            // Applies the same override as Matchcode to Auftraggeber.
            get { return new PropertyDefinition(); }  
        }
        
        /// <summary>   
        /// Projektschritte im Projekt.   
        /// </summary>  
        [RelationshipAttribute(Sagede.Shared.SData.Schema.Relationship.Complex)]   
        public PropertyDefinition ProjekteSchritte   
        {  
            get   
            {  
                // A collection with a Complex relationship. Its Name matches the key in
                // ChildResourcesParentToChildFields and the resource name passed to the base
                // constructor of ProjekteSchritteResource.
                return new PropertyDefinition()  
                {  
                    Name = "ProjekteSchritte",  
                    Label = "ProjekteSchritte",  
                    CanPut = true,  
                    CanPost = true,  
                    CanGet = true,  
                    Relationship = Sagede.Shared.SData.Schema.Relationship.Complex,  
                    IsCollection = true  
                };  
            }  
        }  
        
        /// <summary>   
        /// Beteiligte am Projekt.   
        /// </summary>  
        [RelationshipAttribute(Sagede.Shared.SData.Schema.Relationship.Complex)]   
        public PropertyDefinition ProjekteMitarbeiter   
        {  
            get   
            {  
                // Built like ProjekteSchritte. The name matches the ProjekteMitarbeiterResource
                // constructor argument and its map entry.
                return new PropertyDefinition()  
                {  
                    Name = "ProjekteMitarbeiter",  
                    Label = "ProjekteMitarbeiter",  
                    CanPut = true,  
                    CanPost = true,  
                    CanGet = true,  
                    Relationship = Sagede.Shared.SData.Schema.Relationship.Complex,  
                    IsCollection = true  
                };  
            }  
        }  
        
        [QueryComputedColumn]   
        public PropertyDefinition SYS_CHANGE_VERSION   
        {  
            get   
            {  
                // A read-only computed Int32 filled by the ISNULL subquery in
                // ResourceDataSourceQueryOrTable.
                return new PropertyDefinition()  
                {  
                    Name = "SYS_CHANGE_VERSION",  
                    Label = "SYS_CHANGE_VERSION",  
                    CanPut = false,  
                    CanPost = false,  
                    CanGet = true,  
                    Type = BasicType.BasicInt32Type,  
                    TypeName = BasicType.BasicInt32Type.Name,  
                    IsReadOnly=true  
                };  
            }  
        }  
        
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields  
        {  
            get  
            {  
                // Each key is a child resource name, and each value lists the fields shared by
                // parent and child. Both children are joined on Projektnummer and Mandant, so a
                // step of project 100 in Mandant 1 belongs only to that project in that Mandant.
                return new Dictionary<string, ParentToChildFields>()  
                {  
                    { "ProjekteSchritte", new ParentToChildFields() { "Projektnummer", "Mandant" }},   
                    { "ProjekteMitarbeiter", new ParentToChildFields() { "Projektnummer", "Mandant" }},   
                };  
            }  
        }  
        
        /// <summary>
        /// False, unlike ProjekteSchritteResource.
        /// </summary>
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                // Like the other resources this query is wrapped in parentheses, so that it can be
                // used as a derived table.
                query.Append("(Select Proj.*, ");  
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekte, 0) C ");  
                // Change rows are matched per Mandant and Projektnummer. A project with no
                // change-tracking entry gets 0.
                query.Append("where C.Mandant = Proj.Mandant and C.Projektnummer = Proj.Projektnummer),0) as SYS_CHANGE_VERSION ");  
                query.Append(" from KHKProjekte Proj) ");  
                return query.ToString();   
            }  
        }  
    }  
}
