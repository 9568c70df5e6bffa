/*
 * Exposes the KHKGruppen rows whose Typ is 40049 as a resource that can be searched, paged, posted
 * and put. The constructor fixes the capabilities, and attributes require Typ and Bezeichnung. A
 * computed read-only SYS_CHANGE_VERSION column is declared, and ResourceDataSourceQueryOrTable
 * gives the SQL the rows are read from. Two pairs must stay in step: the Typ default with the Typ
 * in the query's Where clause, and the SYS_CHANGE_VERSION property name with the query's column
 * alias.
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
    /// Class GrundlagenProjektschritteResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 13.04.2012
    /// </remarks>
    public class GrundlagenProjektschritteResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenProjektschritteResource" />-Klasse. </summary>
        public GrundlagenProjektschritteResource()
            : base("GrundlagenProjektschritte", "GrundlagenProjektschritte", true)
        {
            // Post and put are enabled, so records can be created and updated. Search and all
            // paging modes are enabled too.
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
            DefaultValue = "40049")]
        public PropertyDefinition Typ
        {
            // Typ is mandatory and non-nillable. Its default 40049 matches the query filter, so a
            // record posted without Typ falls inside this resource.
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
            // Bezeichnung is mandatory and non-nillable. There is no default value.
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
                 // This definition is matched by name to the SYS_CHANGE_VERSION alias in the
                 // query. Clients may read it, but post and put cannot set it.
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
                // A fresh empty dictionary is returned each time, so no child resources exist.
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
                // For each group row, the subquery finds the change-tracking entry with equal
                // Mandant, Typ and Gruppe. If that row never changed since version 0, the result
                // is NULL and ISNULL makes it 0.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                returnQuery.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted avoids shared locks, so rows from uncommitted transactions may
                // be returned. Only rows with Typ 40049 are selected.
                returnQuery.Append("from KHKGruppen Grp With(Readuncommitted) Where Grp.Typ='40049'");
                // The outer parentheses turn the select into a derived table that can replace a
                // table name.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
