/*
 * Defines the read-only SData resource Preislisten over KHKPreislisten, with a linked collection
 * of PreislistenArtikel child records. ResourceDataSourceQueryOrTable returns a derived table that
 * exposes the ID column again as ListeID and adds a SYS_CHANGE_VERSION from SQL Server change
 * tracking. ListeID and SYS_CHANGE_VERSION are declared as computed columns whose names match
 * those SQL aliases. ChildResourcesParentToChildFields ties the PreislistenArtikel collection to
 * the parent through the ListeID and Mandant fields.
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
    public class PreislistenResource : AbstractGenericResource, IResourceDataSource
    {
        public PreislistenResource() : base("Preislisten", "Preislisten", true)
        {
            // Posting and putting are disabled; search and all three paging directions are
            // available.
            CanPost         = false;
            CanPut          = false;
            CanSearch       = true;
            CanPageIndex    = true;
            CanPageNext     = true;
            CanPagePrevious = true;
        }

        #region designer-properties

        /// <summary>
        /// The collection is related by reference, so child rows are addressed as a separate
        /// resource rather than embedded by value. The Relationship setting inside the definition
        /// repeats this choice.
        /// </summary>
        [Relationship(Relationship.ByReference)]
        public PropertyDefinition PreislistenArtikel
        {
            get
            {
                    return new PropertyDefinition
                {
                    Name =                  "PreislistenArtikel",
                    Label =                 "PreislistenArtikel",
                    CanPut =                false,
                    CanPost =               false,
                    CanGet =                true,
                        Relationship =          Relationship.ByReference,
                    IsCollection =          true
                };
            }
        }
        #endregion

        #region ComputedProperties

        /// <summary>
        /// ListeID is the alias given to PLst.ID in the query. It is the parent-side value used by
        /// the PreislistenArtikel link below.
        /// </summary>
        [QueryComputedColumn]
        public PropertyDefinition ListeID
        {
            get
            {
                return new PropertyDefinition
                {
                    Name =                  "ListeID",
                    Label =                 "ListeID",
                    CanPut =                false,
                    CanPost =               false,
                    CanGet =                true,
                    Type =                  BasicType.BasicInt32Type,
                    TypeName =              BasicType.BasicInt32Type.Name,
                    IsReadOnly =            true
                };
            }
        }

        /// <summary>
        /// Read-only change-tracking version taken from the query alias of the same name; it is 0
        /// when no change is recorded.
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

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            // The key "PreislistenArtikel" must equal the Name of the collection property above.
            // ListeID and Mandant are the fields that connect a price list to its child rows, so
            // renaming the ListeID alias in the SQL breaks this link.
            get {return new Dictionary<string,ParentToChildFields>
            {
                {"PreislistenArtikel", new ParentToChildFields()
                {
                    "ListeID",
                    "Mandant"
                }}
            };}
        }

        public bool IsMandantInDependedTan
        {
            get
            {
                // Always false for this resource.
                return false;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {

                StringBuilder sb = new StringBuilder();
                // ID is selected first as ListeID and then again through PLst.*, so the derived
                // table carries the same value under both names.
                sb.Append("(Select PLst.ID as ListeID, PLst.*, ");
                sb.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKPreislisten, 0) C ");
                // The change entry is found by Mandant and ID in CHANGETABLE(CHANGES ..., 0), and
                // ISNULL falls back to 0 when none exists.
                sb.Append("where C.Mandant = PLst.Mandant and C.ID = PLst.ID),0) as SYS_CHANGE_VERSION ");
                // The readUncommitted hint reads without shared locks, so uncommitted rows may be
                // seen. The outer parentheses let the text serve as a derived table.
                sb.Append("from KHKPreislisten PLst With(Readuncommitted))");
                return sb.ToString();
            }
        }
        #endregion
    }
}
