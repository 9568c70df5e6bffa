/*
 * Serves KHKProjekteSchritte, which is a child of ProjekteResource and the parent of
 * ProjekteZeiterfassung. The query exposes the table's ID column a second time as SchrittID. That
 * alias is one of the three link fields handed to the ProjekteZeiterfassung child. Override
 * attributes give Berechnungsart the default "0" and make IstStartTermin and IstEndeTermin
 * nillable and closed to put and post. IsMandantInDependedTAN returns true here, as it does in the
 * user resource.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SolriNix.Helper;
using Sagede.Shared.SData.Provider.AdoNet.Sql.Resources;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    public class ProjekteSchritteResource : AbstractGenericResource, IResourceDataSource
    {        
        /// <summary>
        /// The column is neither mandatory nor nillable. DefaultValue supplies "0" as a string.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = false, IsNillable = false, DefaultValue = "0")]
        public PropertyDefinition Berechnungsart
        {
            get { return new PropertyDefinition {}; }
        }

        /// <summary>
        /// Closed to put and post, so this value, like IstEndeTermin, can only be read through this
        /// resource.
        /// </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = false, IsNillable = true, CanPut = false, CanPost = false)]
        public PropertyDefinition IstStartTermin
        {
            get { return new PropertyDefinition { }; }
        }

        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = false, IsNillable = true, CanPut = false, CanPost = false)]
        public PropertyDefinition IstEndeTermin
        {
            get { return new PropertyDefinition { }; }
        }

        /// <summary>
        /// A read-only string column backed by the alias Proj.ID as SchrittID in the query. It has
        /// no stored column of its own in KHKProjekteSchritte.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition SchrittID
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "SchrittID",
                    Label = "SchrittID",
                    CanPut = false,
                    CanPost = false,
                    CanGet = true,
                    Type = BasicType.BasicStringType,
                    TypeName = BasicType.BasicStringType.Name,
                    IsReadOnly = true
                };
            }
        }

        /// <summary>
        /// The Name string matches the ProjekteZeiterfassung key in
        /// ChildResourcesParentToChildFields.
        /// </summary>
        [Helper.Relationship(Sagede.Shared.SData.Schema.Relationship.Child)]
        public PropertyDefinition ProjekteZeiterfassung
        {
            get { return new PropertyDefinition {Name = "ProjekteZeiterfassung", Label = "ProjekteZeiterfassung", CanPut = true, CanPost = true, CanGet = true, Relationship = Sagede.Shared.SData.Schema.Relationship.Child, IsCollection = true}; }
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

        public ProjekteSchritteResource()
            : base("ProjekteSchritte", "ProjekteSchritte", true)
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
            // Child rows are linked by three fields. SchrittID exists only because the query
            // aliases Proj.ID, so renaming that alias breaks this link.
            get { return new Dictionary<string, ParentToChildFields> { { "ProjekteZeiterfassung", new ParentToChildFields { "Projektnummer", "Mandant", "SchrittID" } } }; }
        }

        public bool IsMandantInDependedTAN
        {
            get { return true; }
        }
        
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var dbquery = new StringBuilder();
                dbquery.Append("(Select Proj.*, ");
                dbquery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKProjekteSchritte, 0) C ");
                // Matching on Mandant, Projektnummer and ID ties each step to its own change row,
                // or gives 0 when none exists. ID is bracketed in both references.
                dbquery.Append("where C.Mandant = Proj.Mandant and C.Projektnummer = Proj.Projektnummer and C.[ID] = Proj.[ID]),0) as SYS_CHANGE_VERSION, ");
                // The comma that ends the previous fragment is needed because this extra column
                // follows SYS_CHANGE_VERSION in the select list.
                dbquery.Append("Proj.ID as SchrittID ");
                dbquery.Append("from KHKProjekteSchritte Proj With(readUncommitted) ) ");
                return dbquery.ToString();
            }
        }
    }
}
