/*
 * Serves a fixed two-row list of Value and Bezeichnung pairs built entirely from SQL literals,
 * with no table behind it. The constructor disables post and put and leaves search and paging on.
 * The class declares no property overrides and no change-version column, so the SQL text alone
 * defines what clients see.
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
    /// Class GrundlagenStaticMitarbeiterGeschlechtResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 25.04.2012
    /// </remarks>
    public class GrundlagenStaticMitarbeiterGeschlechtResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenStaticMitarbeiterGeschlechtResource" />-Klasse. </summary>
        public GrundlagenStaticMitarbeiterGeschlechtResource()
            : base("GrundlagenStaticMitarbeiterGeschlecht", "GrundlagenStaticMitarbeiterGeschlecht", true)
        {
            // Post and put are off. Because the rows come from literals, there is no table a write
            // could reach, while search and paging still work over the two rows.
            this.CanPost = false;
            this.CanPut = false;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;

        }

         /// <summary>
        /// Gets an enumeration of all ParentToChildelations.</summary>
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
             get
             {
                // Each call returns a new empty dictionary, so there are no child resources.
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
                // Value is cast to smallint in both selects so that the union yields one column
                // type. A lookup for Value 1 returns männlich, and one for Value 2 returns
                // weiblich.
                returnQuery.Append("(Select cast(1 as smallint) as Value, 'männlich' as Bezeichnung ");
                // union removes duplicate rows, which cannot occur here because the Values differ.
                // A new entry needs another union select with the same column names and types.
                returnQuery.Append("union ");
                returnQuery.Append("Select cast(2 as smallint) as Value, 'weiblich' as Bezeichnung ");
                // The parentheses let the whole union stand where a table name would.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
