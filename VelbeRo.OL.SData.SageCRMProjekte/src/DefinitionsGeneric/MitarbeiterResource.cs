/*
 * Describes active employees from KHKMitarbeiter as a writable, searchable, pageable generic
 * resource. ResourceDataSourceQueryOrTable returns all table columns plus a computed
 * SYS_CHANGE_VERSION, which the property of that name declares as a read-only Int32.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

    public class MitarbeiterResource  : AbstractGenericResource, IResourceDataSource
    { 
        public MitarbeiterResource() 
          : base("Mitarbeiter",  "Mitarbeiter", true)
        {
            CanPost = true;  
            CanPut = true;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        [QueryComputedColumn]   
        public PropertyDefinition SYS_CHANGE_VERSION   
        {  
            get   
            {  
                // Rebuilt on every get. It is marked computed because the column exists only in
                // the query, not in KHKMitarbeiter.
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
                return new Dictionary<string, ParentToChildFields>()  
                {  
                };  
            }  
        }  
        
        /// <summary>
        /// False, as for most resources in this set.
        /// </summary>
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                query.Append("(Select M.*, ");  
                // Change rows are matched per Mandant and Nummer. ISNULL yields 0 for an employee
                // with no change-tracking entry.
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKMitarbeiter, 0) C ");  
                query.Append("where C.Mandant = M.Mandant and C.Nummer = M.Nummer),0) as SYS_CHANGE_VERSION ");  
                // Only rows with Aktiv equal to -1 are returned; a row with Aktiv 0, for example,
                // is left out of every read.
                query.Append(" from KHKMitarbeiter M Where M.Aktiv = -1 )");  
                return query.ToString();   
            }  
        }  
    }  
}
