/*
 * Defines an SData resource named ArtikelBezeichnung. Clients can search it and page through it,
 * but they cannot post or put to it. Its rows come from the SQL text in
 * ResourceDataSourceQueryOrTable, which takes every column of KHKArtikelBezeichnung and adds a
 * SYS_CHANGE_VERSION column read from SQL Server change tracking. The property getters publish the
 * schema: Mandant and Artikelnummer are flagged as unique key fields, and SYS_CHANGE_VERSION is a
 * read-only integer computed by the query. No child resources are linked.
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
    public class ArtikelBezeichnungResource : AbstractGenericResource
    {
        public ArtikelBezeichnungResource() : base("ArtikelBezeichnung", "ArtikelBezeichnung", true)
        {
            // Writes are switched off while search and all three paging modes stay on, so this
            // resource is only read through the service.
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
                // Each read of the property builds a new PropertyDefinition, so changing a
                // returned instance does not alter the schema for later reads.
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

        public PropertyDefinition Artikelnummer
        {
            get
            {
                // Artikelnummer is a non-nillable string and the second field flagged as unique
                // key next to Mandant.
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

        #endregion

        #region ComputedProperties

        /// <summary>
        /// This is not a stored column; it is the SYS_CHANGE_VERSION alias produced by the subquery
        /// in ResourceDataSourceQueryOrTable, so the Name here must stay equal to that alias.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
            get
            {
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
        /// The empty dictionary declares that this resource has no child collections to link.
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
                sb.Append("Select ArtBez.*, ");
                // CHANGETABLE(CHANGES ..., 0) lists the rows changed since change-tracking version
                // 0. The correlated subquery picks the entry whose Mandant, Artikelnummer and
                // Sprache equal those of the current row.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKArtikelBezeichnung, 0) C ");
                sb.Append("where C.Mandant = ArtBez.Mandant and C.Artikelnummer = ArtBez.Artikelnummer ");
                // ISNULL turns a missing change entry into 0, so a row with no tracked change
                // reports SYS_CHANGE_VERSION 0 instead of NULL.
                sb.Append("and C.Sprache = ArtBez.Sprache),0) as SYS_CHANGE_VERSION ");
                // The readUncommitted hint reads without waiting for locks, so rows written by
                // transactions that are not yet committed can show up.
                sb.Append(" from KHKArtikelBezeichnung ArtBez With(readUncommitted) ");
              
                return sb.ToString();
            }
        }

        #endregion
    }
}
