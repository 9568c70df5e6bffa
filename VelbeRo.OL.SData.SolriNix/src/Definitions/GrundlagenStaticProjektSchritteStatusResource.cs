/*
 * Serves a fixed three-row list of Value and Bezeichnung pairs built from SQL literals, without
 * reading any table. The constructor turns post and put off, so clients can only search and page
 * through these rows. No property overrides or change-version column are declared, so the SQL text
 * alone determines what is returned.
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
    /// Class GrundlagenStaticProjektSchritteStatusResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 25.04.2012
    /// </remarks>
    public class GrundlagenStaticProjektSchritteStatusResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenStaticProjektSchritteStatusResource" />-Klasse. </summary>
        public GrundlagenStaticProjektSchritteStatusResource()
            : base("GrundlagenStaticProjektSchritteStatus", "GrundlagenStaticProjektSchritteStatus", true)
        {
            // Post and put are disabled. The rows exist only as literals in the query, so there is
            // nowhere to write, while search and paging remain available.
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
                // Every call yields a fresh empty dictionary, meaning no child resources.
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
                // Each select casts its Value to smallint so that all three parts of the union
                // share one column type. For example, Value 0 maps to Neu and Value 2 maps to
                // Abgeschlossen.
                returnQuery.Append("(Select cast(0 as smallint) as Value, 'Neu' as Bezeichnung ");
                // union also removes duplicates, but the three Values are distinct, so all three
                // rows are kept.
                returnQuery.Append("union ");
                returnQuery.Append("Select cast(1 as smallint) as Value, 'Aktiv' as Bezeichnung ");
                returnQuery.Append("union ");
                // A further status would need another union select with a distinct smallint Value
                // and a Bezeichnung.
                returnQuery.Append("Select cast(2 as smallint) as Value, 'Abgeschlossen' as Bezeichnung ");
                // The closing parenthesis makes the union a derived table usable where a table
                // name is expected.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
