/*
 * Describes a read-only, searchable and pageable SData resource over the price list article table.
 * Each property getter builds a fresh PropertyDefinition. Mandant and ListeID are declared as
 * unique keys, and SYS_CHANGE_VERSION as a query-computed column. ResourceDataSourceQueryOrTable
 * supplies the SQL that fills these columns and adds each row's latest change-tracking version.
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
    /// <summary>
    /// Read-only price list articles. These are reached as the child collection of Preislisten, and
    /// can also be searched directly.
    /// </summary>
    public class PreislistenArtikelResource : AbstractGenericResource
    {
        /// <summary>
        /// Post and put are switched off, so clients can only read and search; CanDelete is not set
        /// here.
        /// </summary>
        public PreislistenArtikelResource() : base("PreislistenArtikel", "PreislistenArtikel", true)
        {
            CanPost         = false;
            CanPut          = false;
            CanSearch       = true;
            CanPageIndex    = true;
            CanPageNext     = true;
            CanPagePrevious = true;
        }
        #region designer-properties
        /// <summary>
        /// Int16, read-only and a unique key together with ListeID. It is declared with
        /// Relationship.ByValue, not the ManyToOne used for Mandant in the bank-detail resource.
        /// </summary>
        public PropertyDefinition Mandant
        {
            get
            {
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
        /// Links each article row to its price list. Preislisten passes ListeID and Mandant down to
        /// select these children, so both names must stay as they are.
        /// </summary>
        public PropertyDefinition ListeID
        {
            get
            {
                // Int32 and never nillable; it is the second half of the unique key.
                return new PropertyDefinition
                {
                    Name =                  "ListeID",
                    Type =                  BasicType.BasicInt32Type,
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
        /// The attribute marks this value as produced by the data source query instead of a stored
        /// column; it is read from the SYS_CHANGE_VERSION alias in ResourceDataSourceQueryOrTable.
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
        /// A new empty map is returned on each get, so this resource declares no children of its
        /// own.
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
                // Unlike the bank-detail source, this query is a bare SELECT, not wrapped in
                // parentheses.
                sb.Append("Select PLstArt.*, ");
                // CHANGES from version 0 lists every tracked change. ISNULL turns a missing match
                // into 0, so a row never changed since tracking began reports version 0.
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKPreislistenArtikel, 0) C ");
                // Matched on ID only, without Mandant, unlike the parent list query.
                sb.Append("where C.ID = PLstArt.ID),0) as SYS_CHANGE_VERSION ");
                // readUncommitted can return rows that are not yet committed.
                sb.Append(" from KHKPreislistenArtikel PLstArt With(readUncommitted) ");

                return sb.ToString();
            }
        }

        #endregion
    }
}
