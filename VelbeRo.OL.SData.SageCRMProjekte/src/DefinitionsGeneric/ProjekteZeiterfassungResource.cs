/*
 * Lists time entries from KHKProjekteZeiterfassung across all projects as a read-only, searchable,
 * pageable generic resource. The query returns every table column plus SYS_CHANGE_VERSION.
 * ProjekteSchritteResource names this resource as its child collection.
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
        /// Auflistung der Zeiterfassungen im Projektmanager übergreifend unabhängig von Projekten
        /// </summary>
    public class ProjekteZeiterfassungResource  : AbstractGenericResource, IResourceDataSource
    { 
        public ProjekteZeiterfassungResource() 
          : base("ProjekteZeiterfassung",  "ProjekteZeiterfassung", true)
        {
            // Post and Put are off, so entries are only read through this resource.
            CanPost = false;  
            CanPut = false;  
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
                // A read-only computed Int32, rebuilt on every get.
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
                // No children: time entries are the lowest level under Projekte and
                // ProjekteSchritte.
                return new Dictionary<string, ParentToChildFields>()  
                {  
                };  
            }  
        }  
        
        /// <summary>
        /// False, as for the other project resources except ProjekteSchritteResource.
        /// </summary>
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                query.Append("(Select ProjZeit.*, ");  
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekteZeiterfassung, 0) C ");  
                // Change rows are matched on Mandant and ID only, not on the project. ISNULL gives
                // 0 for an entry with no change-tracking row.
                query.Append("where C.Mandant = ProjZeit.Mandant and C.[ID] = ProjZeit.[ID]),0) as SYS_CHANGE_VERSION ");  
                query.Append(" from KHKProjekteZeiterfassung ProjZeit ) ");  
                return query.ToString();   
            }  
        }  
    }  
}
