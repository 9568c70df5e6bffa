/*
 * Describes cost centres from KHKKostenstellen as a generic resource that can be read, searched,
 * paged, posted and put. KstPreset is defined in full in code, while Bezeichnung and Verdichtung
 * take their overrides only from attributes. SYS_CHANGE_VERSION is the computed column filled by
 * the query in ResourceDataSourceQueryOrTable. That query keeps every column of the table and adds
 * the change version for each Mandant and KstStelle.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

    public class KostenstellentraegerResource  : AbstractGenericResource, IResourceDataSource
    { 
        public KostenstellentraegerResource() 
          : base("Kostenstellentraeger",  "Kostenstellentraeger", true)
        {
            CanPost = true;  
            CanPut = true;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        public PropertyDefinition KstPreset  
        {  
            get  
            {  
                // KstPreset is a one-character, mandatory, non-nillable string that can be
                // filtered and grouped. Unlike SYS_CHANGE_VERSION it sets neither CanPut nor
                // CanPost itself.
                return new PropertyDefinition()  
                {  
                    Name = "KstPreset",  
                    Label = "KstPreset",  
                    Type = BasicType.BasicStringType,  
                    MaxLength = 1,  
                    IsMandatory = true,  
                    CanGet = true,  
                    IsNillable = false,  
                    CanFilter = true,  
                    CanGroup = true,    
                };  
            }
        }  
        
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]   
        public PropertyDefinition Bezeichnung   
        {  
            // The getter returns an empty definition; only the attribute makes Bezeichnung
            // mandatory and non-nillable.
            get { return new PropertyDefinition(); }  
        }
        
        /// <summary>  
        /// Verdichtung  
        /// </summary>  
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false,  DefaultValue = "0")]   
        public PropertyDefinition Verdichtung   
        {  
            // Follows the same pattern as Bezeichnung, and the attribute also gives the default
            // value "0".
            get { return new PropertyDefinition(); }  
        }  
        
        [QueryComputedColumn]   
        public PropertyDefinition SYS_CHANGE_VERSION   
        {  
            get   
            {  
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
        /// False here, unlike GrundlagenMitarbeiterSageUserResource and ProjekteSchritteResource.
        /// </summary>
        public bool IsMandantInDependentTan { get { return false; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                query.Append("(Select Kst.*, ");  
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKostenstellen, 0) C ");  
                // The change row is matched on Mandant and KstStelle together. A cost centre with
                // no tracked change gets SYS_CHANGE_VERSION 0 through ISNULL.
                query.Append("where C.Mandant = Kst.Mandant and C.KstStelle = Kst.KstStelle),0) as SYS_CHANGE_VERSION ");  
                query.Append("from KHKKostenstellen Kst )");  
                return query.ToString();   
            }  
        }  
    }  
}
