/*
 * Exposes the KHKKostenstellen rows whose KstPreset is 'R' as a resource that clients can search,
 * page, create and update. KostenstellenResource reads the same table with KstPreset 'T', so each
 * row belongs to exactly one of the two resources by that column. The constructor sets the
 * capabilities, and attributes require KstPreset, Bezeichnung and Verdichtung, with defaults 'R'
 * and 0 for the first and last. A computed read-only SYS_CHANGE_VERSION column is declared, and
 * ResourceDataSourceQueryOrTable supplies the SQL, whose filter must equal the KstPreset default.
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
    /// Class KostentraegerResource. </summary>
    /// <remarks>
    /// Version: 1.0.0.0
    /// Datum: 01.05.2012
    /// </remarks>
    public class KostentraegerResource : AbstractGenericResource, IResourceDataSource
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="KostentraegerResource" />-Klasse. </summary>
        public KostentraegerResource()
            : base("Kostentraeger", "Kostentraeger", true)
        {
            // Post and put are on, so this resource accepts new and updated records alongside
            // search and paging.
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
            DefaultValue = "R")]
        public PropertyDefinition KstPreset
        {
            // KstPreset is mandatory and not nillable. Its default 'R' matches the query filter,
            // so a record created without it is stored as one this resource returns, not as a 'T'
            // row.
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
            // Bezeichnung is mandatory and not nillable, and the client must supply it because
            // there is no default.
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
            // Verdichtung is mandatory and not nillable, and its default is 0.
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
                // The definition is bound by name to the query's SYS_CHANGE_VERSION alias. The
                // flags allow reading and block post and put.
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
                // Returns a fresh empty dictionary on every call, so no child resources exist.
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
                // The correlated subquery reads change tracking for KHKKostenstellen since version
                // 0. This is the same table and lookup as the 'T' resource, differing only in the
                // filter below.
                returnQuery.Append("ISNULL((Select C.SYS_CHANGE_VERSION from CHANGETABLE(CHANGES dbo.KHKKostenstellen, 0) C ");
                // The subquery matches on Mandant and KstStelle. A row last changed at version 4
                // reports 4, and a row without a change entry yields NULL, which ISNULL converts
                // to 0.
                returnQuery.Append("where C.Mandant = Kst.Mandant and C.KstStelle = Kst.KstStelle),0) as SYS_CHANGE_VERSION ");
                // Readuncommitted takes no shared locks, so uncommitted rows can appear. The
                // filter keeps only KstPreset 'R' rows and must agree with the KstPreset default.
                returnQuery.Append("from KHKKostenstellen Kst With(Readuncommitted) Where Kst.KstPreset='R'");
                // The outer parentheses make the select a derived table that can stand in for a
                // table name.
                returnQuery.Append(")");
                return returnQuery.ToString();
            }
        }
    }
}
