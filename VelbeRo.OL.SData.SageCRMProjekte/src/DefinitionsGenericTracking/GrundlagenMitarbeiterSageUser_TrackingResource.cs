/*
 * Exposes the change log of USysSecurityUser since a given version as a read-only tracking
 * resource. LAST_SYNCHRONIZATION_VERSION is the key property and shares its name with the token in
 * the query where CHANGETABLE expects the start version. Each result row is one changed user, with
 * its operation, versions and context. The current table row is added when it still exists.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGenericTracking
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

    public class GrundlagenMitarbeiterSageUser_TrackingResource  : AbstractGenericResourceTracking, IResourceDataSource
    { 
        public GrundlagenMitarbeiterSageUser_TrackingResource() 
          : base("GrundlagenMitarbeiterSageUser_Tracking",  "GrundlagenMitarbeiterSageUser_Tracking", true)
        {
            CanPost = false;  
            CanPut = false;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION   
        {  
            get   
            {  
                // Int64, mandatory, unique key, sortable and filterable. It is not a column of the
                // query's result set.
                return new PropertyDefinition()  
                {  
                    Name = "LAST_SYNCHRONIZATION_VERSION",  
                    Label = "LAST_SYNCHRONIZATION_VERSION",  
                    Type = BasicType.BasicInt64Type,  
                    IsReadOnly = true,  
                    IsMandatory = true,  
                    IsUniqueKey = true,  
                    CanGet = true,  
                    IsNillable = false,  
                    CanFilter = true,  
                    CanGroup = true,  
                    CanSort = true  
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
        
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                // SYS_CHANGE_CONTEXT is binary, so it is cast to VARCHAR(128) and returned as
                // Context. C.UserName is returned again as SYS_CHANGE_UserName.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.UserName as SYS_CHANGE_UserName, TTable.* ");  
                // The string is not runnable SQL until $[LAST_SYNCHRONIZATION_VERSION] is replaced
                // by a number. With 120 there, CHANGETABLE returns one row per user changed after
                // version 120.
                query.Append("from CHANGETABLE(CHANGES USysSecurityUser, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");  
                // The left join keeps deleted users. For operation 'D' the TTable columns are
                // NULL, and SYS_CHANGE_UserName is the only name left.
                query.Append("Left JOIN USysSecurityUser TTable ");  
                query.Append("ON C.UserName = TTable.UserName ");  
                return query.ToString();   
            }  
        }  
    }  
}
