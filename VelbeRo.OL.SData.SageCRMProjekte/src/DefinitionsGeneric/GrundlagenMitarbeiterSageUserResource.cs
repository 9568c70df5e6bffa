/*
 * Exposes the users of USysSecurityUser as a generic resource that can be read, searched and paged
 * but not written. The constructor sets those capabilities, SYS_CHANGE_VERSION declares the one
 * computed column, and ResourceDataSourceQueryOrTable returns the parenthesised SQL that produces
 * it. The query has no Mandant column.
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
        /// Liste der Mitarbeiter/Benutzer aus dem Sage Benutzermanger zur Verwendung
        /// weiterer Daten aus Mandanten übergreifend
        /// </summary>
    public class GrundlagenMitarbeiterSageUserResource  : AbstractGenericResource, IResourceDataSource
    { 
        public GrundlagenMitarbeiterSageUserResource() 
          : base("GrundlagenMitarbeiterSageUser",  "GrundlagenMitarbeiterSageUser", true)
        {
            // Post and Put are off, so this resource serves reads only; search and all three
            // paging modes stay on.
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
                // A new read-only Int32 definition is built on each get. It is marked computed
                // because its value comes from the change-tracking subquery, not from a stored
                // column.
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
        
        public bool IsMandantInDependentTan { get { return true; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                // The inner join drops users that have no USysSecurityUserHistory row. DisplayName
                // falls back to UserName when the history value is NULL.
                query.Append("(Select TU.UserName, IsNull(TUH.DisplayName, TU.UserName) AS DisplayName, TU.Description, ");  
                // ISNULL gives 0 for a user with no entry in CHANGETABLE(CHANGES ..., 0), so
                // SYS_CHANGE_VERSION is never NULL.
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.USysSecurityUser, 0) C ");  
                query.Append("where C.UserName = TU.UserName),0) as SYS_CHANGE_VERSION ");  
                query.Append("from USysSecurityUser TU Inner Join USysSecurityUserHistory TUH ");  
                query.Append("ON TU.UserName = TUH.UserName ");  
                query.Append(")");  
                return query.ToString();   
            }  
        }  
    }  
}
