/*
 * Exposes the KHKGruppen rows whose Typ is 40042 as a resource that clients can search, page,
 * create and update. The constructor sets the capability flags, and attributes declare Typ and
 * Bezeichnung as required. A computed read-only SYS_CHANGE_VERSION column is defined, and
 * ResourceDataSourceQueryOrTable returns the SQL the rows are read from. The query's Typ filter
 * equals the Typ default, and its computed column alias equals the SYS_CHANGE_VERSION property
 * name, so editing one side requires editing the other.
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
    /// Class GrundlagenProjektverantwortlicherResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 13.04.2012
    /// </remarks>
    public class GrundlagenProjektverantwortlicherResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenProjektverantwortlicherResource" />-Klasse. </summary>
        public GrundlagenProjektverantwortlicherResource()
            : base("GrundlagenProjektverantwortlicher", "GrundlagenProjektverantwortlicher", true)
        {
            // Post and put enabled: besides search and paging, this resource accepts new and
            // changed records.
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
            DefaultValue = "40042")]
        public PropertyDefinition Typ
        {
            // Typ is required and not nillable. Its default 40042 is exactly what the query
            // filters on, so a record created without Typ is still found by this resource.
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
            // Bezeichnung is required and not nillable, and it has no default, so the client has
            // to provide it.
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
                 // This definition is bound by name to the SYS_CHANGE_VERSION alias in the query.
                 // Post and put are disabled for it, and reading is allowed.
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
                // Returns a newly created empty dictionary on each call: no child resources are
                // declared.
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
                // The correlated subquery reads the change-tracking entry whose Mandant, Typ and
                // Gruppe equal the group row's. Without such an entry since version 0 it returns
                // NULL, which ISNULL replaces with 0.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                returnQuery.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted reads without shared locks, so rows not yet committed can be
                // returned. The filter selects Typ 40042, matching the Typ default.
                returnQuery.Append("from KHKGruppen Grp With(Readuncommitted) Where Grp.Typ='40042'");
                // The outer parentheses let the select be placed wherever a table name is
                // expected.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
