/*
 * Describes the assignment of employees to projects as a writable generic resource, one row per
 * project and employee in KHKProjekteMitarbeiter. Projektnummer and Mitarbeiternummer carry their
 * settings in attributes and together form the unique key. ProjekteResource lists this resource as
 * a child, linked by Projektnummer and Mandant.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

    public class ProjekteMitarbeiterResource  : AbstractGenericResource, IResourceDataSource
    { 
        public ProjekteMitarbeiterResource() 
          : base("ProjekteMitarbeiter",  "ProjekteMitarbeiter", true)
        {
            CanPost = true;  
            CanPut = true;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        /// <summary>  
        /// Projektnummer mit dem der Mitarbeiter zugeordnet wird.   
        /// </summary>  
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsUniqueKey = true, IsNillable = false)]   
        public PropertyDefinition Projektnummer   
        {  
            // Empty definition: the attribute alone makes this field mandatory, non-nillable and
            // part of the unique key.
            get { return new PropertyDefinition(); }  
        }
        
        /// <summary>  
        /// Mitarbeiternummer/Personalnummer/Kennung des zugeordneten Mitarbeiters  
        /// </summary>  
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsUniqueKey = true, IsNillable = false)]   
        public PropertyDefinition Mitarbeiternummer   
        {  
            // This is the second half of the key. The same employee number may repeat across
            // projects, but each pair of Projektnummer and Mitarbeiternummer is unique.
            get { return new PropertyDefinition(); }  
        }
        
        [QueryComputedColumn]   
        public PropertyDefinition SYS_CHANGE_VERSION   
        {  
            get   
            {  
                // The value comes only from the change-tracking subquery in
                // ResourceDataSourceQueryOrTable.
                return new PropertyDefinition()  
                {  
                    Name = "SYS_CHANGE_VERSION",  
                    Label = "SYS_CHANGE_VERSION",  
                    CanPut = true,  
                    CanPost = true,  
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
                // No child resources hang below this one.
                return new Dictionary<string, ParentToChildFields>()  
                {  
                };  
            }  
        }  
        
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                query.Append("(Select Proj.*, ");  
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekteMitarbeiter, 0) C ");  
                // The change row must match all three columns: Mandant, Projektnummer and
                // Mitarbeiternummer. Matching on fewer columns could hand the scalar subquery
                // several rows, which SQL Server rejects.
                query.Append("where C.Mandant = Proj.Mandant and C.Projektnummer = Proj.Projektnummer and C.Mitarbeiternummer = Proj.Mitarbeiternummer),0) as SYS_CHANGE_VERSION ");  
                query.Append(" from KHKProjekteMitarbeiter Proj )");  
                return query.ToString();   
            }  
        }  
    }  
}
