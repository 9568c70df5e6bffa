/*
 * Exposes the KHKKostenstellen rows whose KstPreset is 'T' as a resource that clients can search,
 * page, create and update. KostentraegerResource reads the same table filtered on 'R' instead, so
 * the two resources split that table between them. The constructor sets the capabilities, and
 * attributes make KstPreset, Bezeichnung and Verdichtung mandatory, with defaults 'T' and 0 for
 * the first and last. A read-only SYS_CHANGE_VERSION column is computed, and
 * ResourceDataSourceQueryOrTable supplies the SQL. The KstPreset default must equal the query
 * filter.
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
    using System;

    using Sagede.Shared.Core;
    using Sagede.Shared.Data;
    using Sagede.Shared.SData;
    using Sagede.ApplicationServer50.OfficeLine.DriverExtension;

    /// <summary>
    /// Class KostenstellenResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 03.05.2012
    /// </remarks>
    public class KostenstellenResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="KostenstellenResource" />-Klasse. </summary>
        public KostenstellenResource()
            : base("Kostenstellen", "Kostenstellen", true)
        {
            // Post and put are enabled, so records can be created and changed as well as searched
            // and paged.
            this.CanPost = true;
            this.CanPut = true;
            this.CanSearch = true;
            this.CanPageIndex = true;
            this.CanPageNext = true;
            this.CanPagePrevious = true;
        }

        /// <summary>
        /// KstPreset. </summary>
        [PropertyDefinitionOverrideDataresourceParts(
            IsMandatory = true,
            IsNillable = false,
            DefaultValue = "T")]
        public PropertyDefinition KstPreset
        {
            // KstPreset must be sent and not null. Its default 'T' equals the query filter, so a
            // record posted without KstPreset lands in this resource and not in the 'R' one.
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
            // Bezeichnung is mandatory and not nillable, and it has no default value.
            get
            {
                // Der Rückgabewert ist nicht von belang.
                return new PropertyDefinition();
            }
        }

        /// <summary>
        /// Verdichtung. </summary>
        [PropertyDefinitionOverrideDataresourceParts(
        IsMandatory = true,
        IsNillable = false,
        DefaultValue = "0")]
        public PropertyDefinition Verdichtung
        {
            // Verdichtung is mandatory and not nillable. When the client omits it, the declared
            // default is 0.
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
                // The property name must equal the SYS_CHANGE_VERSION alias in the query. Clients
                // can read the value but cannot post or put it.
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
                // A new empty dictionary is returned on each call, so no child resources are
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
                returnQuery.Append("(Select Kst.*, ");
                // SQL Server change tracking on KHKKostenstellen provides the version of each
                // tracked row's last change since version 0.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKostenstellen, 0) C ");
                // Change rows are matched on Mandant and KstStelle. A cost row last changed at
                // version 9 reports 9, and one with no entry gets NULL, which ISNULL turns into 0.
                returnQuery.Append("where C.Mandant = Kst.Mandant and C.KstStelle = Kst.KstStelle),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted reads without shared locks, so uncommitted rows may be returned.
                // Only rows with KstPreset 'T' are selected, which must agree with the KstPreset
                // default.
                returnQuery.Append("from KHKKostenstellen Kst With(Readuncommitted) Where Kst.KstPreset='T'");
                // The closing parenthesis completes a derived table, so the string can stand where
                // a table name would.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
