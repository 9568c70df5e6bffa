/*
 * Exposes the change log of KHKGruppen since a given version as a tracking resource, one row per
 * changed group keyed by Mandant, Typ and Gruppe. The query starts from CHANGETABLE at the version
 * in the $[LAST_SYNCHRONIZATION_VERSION] token. It left-joins the current table row, so deletions
 * are reported too.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGenericTracking
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

    public class Grundlagen_TrackingResource  : AbstractGenericResourceTracking, IResourceDataSource
    { 
        public Grundlagen_TrackingResource() 
          : base("Grundlagen_Tracking",  "Grundlagen_Tracking", true)
        {
            // Post and Put are on here, while the user tracking resources turn them off.
            CanPost = true;  
            CanPut = true;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION   
        {  
            get   
            {  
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
                // The three key columns come from C under names prefixed with SYS_CHANGE_. They
                // therefore stay filled for deleted groups, whose TTable columns are NULL.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, ");  
                query.Append("C.Typ as SYS_CHANGE_Grundlagen_Typ, C.Gruppe as SYS_CHANGE_Grundlagen_Gruppe, TTable.* ");  
                // Needs the token replaced by a number; with 120 there, only groups changed after
                // version 120 are returned.
                query.Append("from CHANGETABLE(CHANGES dbo.KHKGruppen, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");  
                query.Append("Left JOIN KHKGruppen TTable ");  
                // All three key columns must match. Joining on fewer would pair a change with
                // groups of other types or other Mandanten.
                query.Append("ON C.Mandant = TTable.Mandant and C.Typ = TTable.Typ and C.Gruppe = TTable.Gruppe ");  
                return query.ToString();   
            }  
        }  
    }  
}
