/*
 * Exposes the KHKGruppen rows whose Typ is 40060 as a resource that clients can search, page,
 * create and update. The constructor sets the capability flags, and attributes make Typ and
 * Bezeichnung mandatory. A read-only computed SYS_CHANGE_VERSION column is declared, and
 * ResourceDataSourceQueryOrTable supplies the SQL the rows are read from. The Typ filter in that
 * SQL equals the Typ default, and its column alias equals the computed property's name, so each
 * pair must be changed together.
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
    /// Class GrundlagenMeilensteineResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 13.04.2012
    /// </remarks>
    public class GrundlagenMeilensteineResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenMeilensteineResource" />-Klasse. </summary>
        public GrundlagenMeilensteineResource()
            : base("GrundlagenMeilensteine", "GrundlagenMeilensteine", true)
        {
            // Post and put are on, so records can be created and changed here, in addition to
            // search and paging in every direction.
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
            DefaultValue = "40060")]
        public PropertyDefinition Typ
        {
            // Typ must be sent and may not be null. Its default 40060 equals the query filter, so
            // a new record posted without Typ is one this resource can read back.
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
                 // The Name must equal the SYS_CHANGE_VERSION alias produced by the query. The
                 // flags let clients read the value but never post or put it.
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
                // A new empty dictionary is returned on each call, so this resource declares no
                // child resources.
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
                // CHANGETABLE(CHANGES ..., 0) lists the tracked rows changed since change-tracking
                // version 0, and the match on Mandant, Typ and Gruppe ties them to the current
                // group. A group with no change row gives NULL, which ISNULL turns into 0.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                returnQuery.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted reads without taking shared locks, so rows of transactions that
                // have not yet committed can appear. The Typ value here must stay equal to the Typ
                // default above.
                returnQuery.Append("from KHKGruppen Grp With(Readuncommitted) Where Grp.Typ='40060'");
                // This parenthesis closes the subselect opened at the start, so the whole string
                // can stand where a table name would.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
