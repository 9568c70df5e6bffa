/*
 * Describes project steps from KHKProjekteSchritte as a writable generic resource, with
 * ProjekteResource as its parent and ProjekteZeiterfassung as its child collection. The query
 * exposes the table's ID a second time as the computed SchrittID, which is one of the three link
 * fields to the time entries. Attributes adjust Berechnungsart and the two actual dates.
 * SYS_CHANGE_VERSION is computed per Mandant, Projektnummer and ID.
 */
namespace VelbeRo.OL.SData.SageCRMProjekte.DefinitionsGeneric
{
    using System;
    using System.Collections.Generic;
    using Sagede.Shared.SData.Schema;
    using VelbeRo.OL.SData.Shared;
    using System.Text;
    using VelbeRo.OL.SData.Shared.Attributes;

    public class ProjekteSchritteResource  : AbstractGenericResource, IResourceDataSource
    { 
        public ProjekteSchritteResource() 
          : base("ProjekteSchritte",  "ProjekteSchritte", true)
        {
            CanPost = true;  
            CanPut = true;  
            CanSearch = true;  
            CanPageIndex = true;  
            CanPageNext = true;  
            CanPagePrevious = true;  
        }  
        
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = false, IsNillable = false,  DefaultValue = "0")]   
        public PropertyDefinition Berechnungsart   
        {  
            // The attribute supplies the default "0" and forbids NULL without making the field
            // mandatory.
            get { return new PropertyDefinition(); }  
        }  
        
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = false, IsNillable = true, CanPut = false, CanPost = false)]   
        public PropertyDefinition IstStartTermin   
        {  
            // IstStartTermin may be NULL and cannot be set by Put or Post through this resource.
            get { return new PropertyDefinition(); }  
        }  
        
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = false, IsNillable = true, CanPut = false, CanPost = false)]   
        public PropertyDefinition IstEndeTermin   
        {  
            // Same rules as IstStartTermin, applied to the end date.
            get { return new PropertyDefinition(); }  
        }  
        
        [QueryComputedColumn]   
        public PropertyDefinition SchrittID   
        {  
            get   
            {  
                // A read-only string definition for the column that the query builds as Proj.ID as
                // SchrittID. It is declared computed because an alias in the query produces it,
                // rather than a stored column.
                return new PropertyDefinition()  
                {  
                    Name = "SchrittID",  
                    Label = "SchrittID",  
                    CanPut = false,  
                    CanPost = false,  
                    CanGet = true,  
                    Type = BasicType.BasicStringType,  
                    TypeName = BasicType.BasicStringType.Name,  
                    IsReadOnly=true  
                };  
            }  
        }  
        
        [RelationshipAttribute(Sagede.Shared.SData.Schema.Relationship.Complex)]   
        public PropertyDefinition ProjekteZeiterfassung   
        {  
            get   
            {  
                // Complex collection of time entries. Its name matches the
                // ProjekteZeiterfassungResource constructor argument and the key in
                // ChildResourcesParentToChildFields.
                return new PropertyDefinition()  
                {  
                    Name = "ProjekteZeiterfassung",  
                    Label = "ProjekteZeiterfassung",  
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
                // Filled by the ISNULL subquery; the value is 0 when the step has no
                // change-tracking entry.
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
                // Time entries are linked on Projektnummer, Mandant and SchrittID. Removing the
                // SchrittID alias from the query would leave this link with a field the rows do
                // not carry.
                return new Dictionary<string, ParentToChildFields>()  
                {  
                    { "ProjekteZeiterfassung", new ParentToChildFields() { "Projektnummer", "Mandant", "SchrittID" }},   
                };  
            }  
        }  
        
        /// <summary>
        /// True takes a new step's number (TAN) from the main device's counter, shared by all Mandanten,
        /// instead of the Mandant's own counter.
        /// </summary>
        public bool IsMandantInDependentTan { get { return true; } }  
        
        public string ResourceDataSourceQueryOrTable   
        {  
            get   
            {   
                var query = new StringBuilder();  
                query.Append("(Select Proj.*, ");  
                query.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekteSchritte, 0) C ");  
                // The change row is matched on Mandant, Projektnummer and ID, with ID written in
                // brackets as an identifier.
                query.Append("where C.Mandant = Proj.Mandant and C.Projektnummer = Proj.Projektnummer and C.[ID] = Proj.[ID]),0) as SYS_CHANGE_VERSION, ");  
                // Repeats ID under the name SchrittID, which both the computed property and the
                // child link field refer to.
                query.Append("Proj.ID as SchrittID ");  
                query.Append("from KHKProjekteSchritte Proj ) ");  
                return query.ToString();   
            }  
        }  
    }  
}
