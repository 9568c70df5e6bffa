/*
 * Exposes the KHKGruppen rows whose Typ is 40048 as a resource that supports search, paging, post
 * and put. The constructor sets those capabilities, and attributes require Typ and Bezeichnung. A
 * computed read-only SYS_CHANGE_VERSION column is declared, and ResourceDataSourceQueryOrTable
 * supplies the SQL the data is read from. The Typ default and the Typ in the query's Where clause
 * are the same value, and the property name SYS_CHANGE_VERSION equals the query's column alias, so
 * each pair must be kept in step.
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
    /// Class GrundlagenNaKaStatusResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 13.04.2012
    /// </remarks>
    public class GrundlagenNaKaStatusResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="GrundlagenNaKaStatusResource" />-Klasse. </summary>
        public GrundlagenNaKaStatusResource()
            : base("GrundlagenNaKaStatus", "GrundlagenNaKaStatus", true)
        {
            // Post and put enabled: clients can create and update records, not just search and
            // page through them.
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
            DefaultValue = "40048")]
        public PropertyDefinition Typ
        {
            // Typ is mandatory and non-nillable with default 40048, the value the query filters
            // on. A record created with a different Typ would not be returned by this resource.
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
            // Bezeichnung is mandatory and non-nillable but has no default, so a client must send
            // it.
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
                 // Reads resolve this property by name against the query's SYS_CHANGE_VERSION
                 // alias. CanPut and CanPost are false, so clients cannot set it.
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
                // Returns a new empty dictionary on every call: this resource has no child
                // relations.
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
                // The subquery looks up the change-tracking entry whose Mandant, Typ and Gruppe
                // equal those of the group row. If none exists since version 0, the subquery is
                // NULL and ISNULL reports 0.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKGruppen, 0) C ");
                returnQuery.Append("where C.Mandant = Grp.Mandant and C.Typ = Grp.Typ and c.Gruppe = Grp.Gruppe),0) as SYS_CHANGE_VERSION ");
                // With(Readuncommitted) skips shared locks, so uncommitted rows may be read. The
                // Typ literal must equal the Typ default above.
                returnQuery.Append("from KHKGruppen Grp With(Readuncommitted) Where Grp.Typ='40048'");
                // The outer parentheses make the whole select usable where a table name is
                // expected.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
