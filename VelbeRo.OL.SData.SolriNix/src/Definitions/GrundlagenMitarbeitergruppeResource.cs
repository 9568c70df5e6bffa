/*
 * Exposes the KHKGruppen rows whose Typ is 40046 as a resource that clients can search and page
 * but cannot create or update. The constructor turns post and put off, yet attributes still mark
 * Typ and Bezeichnung as mandatory. A read-only computed SYS_CHANGE_VERSION column is declared,
 * and ResourceDataSourceQueryOrTable supplies the SQL. Apart from the flags and the Typ value, the
 * class has the same shape as the other KHKGruppen resources, so here too the filter value and the
 * Typ default must agree.
 */
namespace VelbeRo.OL.SData.SolriNix.Definitions
{
    #region Using-Direktiven

    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using VelbeRo.OL.SData.SolriNix;
    using VelbeRo.OL.SData.SolriNix.Definitions;
    using VelbeRo.OL.SData.SolriNix.Helper;

    using Sagede.OfficeLine.Data;
    using Sagede.OfficeLine.Data.Entities.Main;
    using Sagede.OfficeLine.Data.Entities.Main.Catalog;
    using Sagede.OfficeLine.Shared.Security;
    using Sagede.Shared.Data.Service.Filter;
    using Sagede.Shared.SData.Extensions;
    using Sagede.Shared.SData.Schema;

    #endregion

    /// <summary>
    /// Class GrundlagenMitarbeitergruppeResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 13.04.2012
    /// </remarks>
    public class GrundlagenMitarbeitergruppeResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenMitarbeitergruppeResource" />-Klasse. </summary>
        public GrundlagenMitarbeitergruppeResource()
            : base("GrundlagenMitarbeitergruppe", "GrundlagenMitarbeitergruppe", true)
        {
            // Post and put are off, so this resource only serves reads. Search and paging in every
            // direction stay on.
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;
        }

        /// <summary>
        /// Typ. </summary>
        [PropertyDefinitionOverrideDataresourceParts(
            IsMandatory = true,
            IsNillable = false,
            DefaultValue = "40046")]
        public PropertyDefinition Typ
        {
            // Typ is required and may not be null. Its default 40046 equals the query filter,
            // which keeps the declared schema consistent with the rows returned even though
            // posting is disabled.
            get
            {
                // Der Rückgabewert ist nicht von belang.
                return new PropertyDefinition();
            }
        }

        /// <summary>
        /// Bezeichnung. </summary>
        [PropertyDefinitionOverrideDataresourceParts(IsMandatory = true, IsNillable = false)]
        public PropertyDefinition Bezeichnung
        {
            get
            {
                // Der Rückgabewert ist nicht von belang.
                return new PropertyDefinition();
            }
        }

        /// <summary>
        /// SYS_CHANGE_VERSION. </summary>
        [QueryComputedColumn]
        public PropertyDefinition SYS_CHANGE_VERSION
        {
             get
             {
                 // The name must match the SYS_CHANGE_VERSION alias in the query. The flags allow
                 // reading only.
                 return new PropertyDefinition()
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

        /// <summary>
        /// Gets an enumeration of all ParentToChildelations.</summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
             get
             {
                // Each call returns a fresh empty dictionary, so no child resources hang off this
                // one.
                return new Dictionary<string, ParentToChildFields>()
                {
                             };
             }
        }

        /// <summary>
        /// Gets a value indicating whether the resource is independent of the mandant.</summary>
        public bool IsMandantInDependedTAN
        {
             get
             {
                return false;
             }
        }

        /// <summary>
        /// Gets the resource data source query or table. </summary>
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var returnQuery = new StringBuilder();
                returnQuery.Append("(Select Grp.*, ");
                // Change tracking supplies the last change version of the row with the same
                // Mandant, Typ and Gruppe. For example, a group last changed at version 12 reports
                // 12, while one with no change row since version 0 gets NULL, which ISNULL turns
                // into 0.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                returnQuery.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted reads without shared locks, so rows from open transactions can
                // show up. Only rows with Typ 40046 are returned.
                returnQuery.Append("from KHKGruppen Grp With(Readuncommitted) Where Grp.Typ='40046'");
                // Closing the parenthesis makes the string a single derived table that can stand
                // where a table name would.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
