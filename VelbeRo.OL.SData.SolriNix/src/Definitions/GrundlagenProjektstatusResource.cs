/*
 * Exposes the KHKGruppen rows whose Typ is 40043 as a resource that supports search, paging, post
 * and put. The constructor switches those capabilities on, and attributes make Typ and Bezeichnung
 * mandatory. A computed, read-only SYS_CHANGE_VERSION column is declared, and
 * ResourceDataSourceQueryOrTable produces the SQL the data is read from. Because the query filters
 * on the Typ default and names its computed column like the property, these values must be changed
 * together.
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
    /// Class GrundlagenProjektstatusResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 13.04.2012
    /// </remarks>
    public class GrundlagenProjektstatusResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenProjektstatusResource" />-Klasse. </summary>
        public GrundlagenProjektstatusResource()
            : base("GrundlagenProjektstatus", "GrundlagenProjektstatus", true)
        {
            // Post and put are on, so clients can create and update entries in addition to
            // searching and paging.
            this.CanPost = true;
            this.CanPut = true;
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
            DefaultValue = "40043")]
        public PropertyDefinition Typ
        {
            // Typ must be present and not null. Its default 40043 equals the Typ the query filters
            // on, so records posted without it are returned by this resource afterwards.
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
            // Bezeichnung must be present and not null. There is no fallback value.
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
                 // The Name ties this definition to the query's SYS_CHANGE_VERSION alias. The
                 // flags keep the value read-only for clients.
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
                // Every call creates a new empty dictionary, which means no child resources.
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
                // The subquery fetches the change version of the tracked row with the same
                // Mandant, Typ and Gruppe. For example, a row last changed at version 3 yields 3,
                // and a row with no change entry since version 0 yields 0 through ISNULL.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                returnQuery.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted reads without shared locks, so uncommitted data can appear. The
                // Typ literal must equal the Typ default.
                returnQuery.Append("from KHKGruppen Grp With(Readuncommitted) Where Grp.Typ='40043'");
                // Closing the parenthesis lets the whole select be used where a table name goes.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
