/*
 * Defines the SData resource BankverbindungenD over the table KHKBankverbindungenD. Unlike the
 * read-only resources it turns on posting and putting as well as search and paging. The schema
 * declares Mandant and Adresse as non-nillable unique key fields and SYS_CHANGE_VERSION as a
 * read-only integer computed by the query. ResourceDataSourceQueryOrTable builds a parenthesised
 * derived table with every table column plus the change-tracking version matched on ID and
 * Mandant. There are no child resources.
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
    public class BankverbindungenDResource : AbstractGenericResource
    {
        public BankverbindungenDResource() : base("BankverbindungenD", "BankverbindungenD", true)
        {
            // Posting and putting are enabled here, in addition to search and all paging modes.
            CanPost                     = true;
            CanPut                      = true;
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
                // Every read returns a new PropertyDefinition instance.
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

        public PropertyDefinition Adresse
        {
            get
            {
                // Adresse is an Int32 key field, mandatory and non-nillable, and it is the only
                // property apart from Mandant that is flagged CanPost.
                return new PropertyDefinition
                {
                    Name =                  "Adresse",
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
        /// Computed by the query rather than stored. The Name must equal the SYS_CHANGE_VERSION
        /// alias in ResourceDataSourceQueryOrTable, and CanPut and CanPost are false so clients
        /// cannot write it.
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
        /// An empty map, so no child collection is linked to a bank connection row.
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
                // Bankv.* passes every table column through unchanged, including ID, which the
                // change-tracking match below relies on.
                sb.Append("(Select Bankv.*, ");
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKBankverbindungenD, 0) C ");
                // The change entry is matched by ID and Mandant. ISNULL yields 0 for a row with no
                // entry, for example one that has not changed since tracking started.
                sb.Append("where C.ID = Bankv.ID and C.Mandant = Bankv.Mandant ),0) as SYS_CHANGE_VERSION ");
                // The readUncommitted hint avoids waiting on locks but may return uncommitted
                // rows. The outer parentheses make the text usable as a derived table.
                sb.Append(" from KHKBankverbindungenD Bankv With(readUncommitted))");
              
                return sb.ToString();
            }
        }

        #endregion
    }
}
