/*
 * Defines the read-only SData resource ArtikelStueckliste, which is backed by
 * KHKArtikelStueckliste through the IResourceDataSource members at the end of the class.
 * ResourceDataSourceQueryOrTable returns a parenthesised derived table. It exposes the Stueckliste
 * column a second time under the name Artikelnummer and adds a SYS_CHANGE_VERSION value from SQL
 * Server change tracking. Both of these computed columns are declared as properties marked
 * QueryComputedColumn, so their names must match the aliases in the SQL. Mandant and Artikelnummer
 * form the declared key, and no child resources are linked.
 */
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions;
using VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes;
using Sagede.Shared.SData.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGeneric
{
    public class ArtikelStuecklisteResource : AbstractGenericResource, IResourceDataSource
    {
        public ArtikelStuecklisteResource() : base("ArtikelStueckliste", "ArtikelStueckliste", true)
        {
            // Posting and putting are disabled; only search and index, next and previous paging
            // are offered.
            CanPost                     = false;
            CanPut                      = false;
            CanSearch                   = true;
            CanPageIndex                = true;
            CanPageNext                 = true;
            CanPagePrevious             = true;
        }
        #region designer-properties
        public PropertyDefinition Mandant
        {
            get
            {
                // A fresh definition is built on every read, so nothing set on a returned object
                // is kept.
                return new PropertyDefinition
                {
                    Name =                  "Mandant",
                    Type =                  BasicType.BasicInt16Type, 
                    IsReadOnly =            true,
		            IsMandatory =           true,
		            IsUniqueKey =           true,
		            CanGet =                true,
		            IsNillable =            false,
		            CanFilter =             true,
		            CanGroup =              true,
		            CanSort =               true,
                    Relationship =          Relationship.ByValue

                };
            }
        }

        /// <summary>
        /// Artikelnummer has no stored column of that name here. The query fills it from
        /// ArtStk.Stueckliste, so filtering or sorting on Artikelnummer works on the Stueckliste
        /// value.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition Artikelnummer
        {
            get
            {
                return new PropertyDefinition
                {
                    Name =                  "Artikelnummer",
                    Type =                  BasicType.BasicStringType,
	                CanPost =               true,
	                IsMandatory =           true,
	                IsUniqueKey =           true,
	                CanGet =                true,
	                IsNillable =            false,
	                CanFilter =             true,
	                CanGroup =              true,
	                CanSort =               true,
                    Relationship =          Relationship.ByValue
                };
            }
        }

        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
                // Read-only integer that carries the change-tracking version computed in the
                // query, or 0 when the row has no tracked change.
                return new PropertyDefinition
                {
                    Name =                  "SYS_CHANGE_VERSION",
                    Label =                 "SYS_CHANGE_VERSION",
                    CanPut =                false,
                    CanPost =               false,
                    CanGet =                true,
                    Type =                  BasicType.BasicInt32Type,
                    TypeName =              BasicType.BasicInt32Type.Name,
                    IsReadOnly =            true
                };
            }
        }
        
        #endregion

        #region partial-methods

        /// <summary>
        /// No child collections are declared for this resource.
        /// </summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get {return new Dictionary<string,ParentToChildFields>
            {
            };}
        }

        public bool IsMandantInDependedTan {get{return false;}}

        public string ResourceDataSourceQueryOrTable
        {
            get
            {        
                StringBuilder sb = new StringBuilder();
                // Stueckliste is selected under the alias Artikelnummer before ArtStk.*, so the
                // derived table offers the same value under both names.
                sb.Append("(Select ArtStk.Stueckliste as Artikelnummer, ArtStk.*, ");
                // The correlated lookup in CHANGETABLE(CHANGES ..., 0) matches the change entry on
                // Mandant, Stueckliste, Element and AuspraegungID of the current row.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKArtikelStueckliste, 0) C ");
                sb.Append("where C.Mandant = ArtStk.Mandant and C.Stueckliste = ArtStk.Stueckliste ");
                sb.Append("and C.Element = ArtStk.Element ");
                // ISNULL maps a row without a change entry to version 0.
                sb.Append("and C.AuspraegungID = ArtStk.AuspraegungID),0) as SYS_CHANGE_VERSION ");
                // The closing parenthesis ends the derived table opened in the first Append. The
                // readUncommitted hint lets the read skip locks, at the cost of possibly seeing
                // uncommitted data.
                sb.Append("from KHKArtikelStueckliste ArtStk With(Readuncommitted))");
              
                return sb.ToString();
            }
        }

        #endregion
    }
}
