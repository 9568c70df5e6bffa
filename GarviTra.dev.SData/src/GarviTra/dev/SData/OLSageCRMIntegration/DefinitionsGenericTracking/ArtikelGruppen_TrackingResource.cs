/*
 * Provides the change-tracking feed of dbo.KHKArtikelGruppen, whose rows have a four-part key:
 * Mandant, Artikelgruppe, Hauptartikelgruppe and VaterArtikelgruppe. The constructor enables
 * posting, putting, search and paging. The query in ResourceDataSourceQueryOrTable takes its
 * starting version from the $[LAST_SYNCHRONIZATION_VERSION] token, which the Int64 property of the
 * same name describes.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelGruppen_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        /// <summary>
        /// Both name arguments passed to the base are the same string.
        /// </summary>
        public ArtikelGruppen_TrackingResource()
            : base("ArtikelGruppen_Tracking", "ArtikelGruppen_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// Built fresh on every get. It is a read-only Int64 key that callers may filter, group and
        /// sort on.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return new PropertyDefinition
                {
                    Name = "LAST_SYNCHRONIZATION_VERSION",
                    Label = "LAST_SYNCHRONIZATION_VERSION",
                    Type = BasicType.BasicInt64Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = true
                };
            }
        }
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, ParentToChildFields>
                {
                };
            }
        }
        public bool IsMandantInDependedTan
        {
            get
            {
                return false;;
            }
        }
        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();
                // All four key columns are copied out of C under SYS_CHANGE_ names. A deleted
                // group leaves TTable.* entirely NULL, so these copies are then the only record of
                // which group went away.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                query.Append("C.Mandant as SYS_CHANGE_Mandant, C.Artikelgruppe as SYS_CHANGE_Artikelgruppe, ");
                query.Append("C.Hauptartikelgruppe as SYS_CHANGE_Hauptartikelgruppe, ");
                query.Append("C.VaterArtikelgruppe as SYS_CHANGE_VaterArtikelgruppe, ");
                query.Append("TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKArtikelGruppen, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKArtikelGruppen TTable ");
                // The ON clause must list exactly the key columns that C exposes. If the table's
                // key gains a column, this clause and the select list both need it, or one change
                // row can match several groups.
                query.Append("ON C.Mandant = TTable.Mandant and C.Artikelgruppe = TTable.Artikelgruppe ");
                query.Append("and C.Hauptartikelgruppe = TTable.Hauptartikelgruppe ");
                query.Append("and C.VaterArtikelgruppe = TTable.VaterArtikelgruppe ");
                return query.ToString();
            }
        }
    }
}
