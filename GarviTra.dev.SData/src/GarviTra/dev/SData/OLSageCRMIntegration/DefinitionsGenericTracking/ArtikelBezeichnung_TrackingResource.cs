/*
 * Serves the change-tracking feed of dbo.KHKArtikelBezeichnung, whose rows are keyed by Mandant,
 * Artikelnummer and Sprache. ResourceDataSourceQueryOrTable assembles the query from fragments.
 * The LAST_SYNCHRONIZATION_VERSION property describes the starting version that must take the
 * place of the $[LAST_SYNCHRONIZATION_VERSION] token in that query.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelBezeichnung_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelBezeichnung_TrackingResource()
            : base("ArtikelBezeichnung_Tracking", "ArtikelBezeichnung_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// Each get returns a fresh definition. It is mandatory and non-nillable because
        /// CHANGETABLE cannot run without a concrete starting version.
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
                // The change metadata comes first, followed by the key columns renamed so they
                // stay apart from the same-named columns in TTable.*.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                query.Append("C.Mandant as SYS_CHANGE_Mandant, C.Artikelnummer as SYS_CHANGE_Artikelnummer, ");
                query.Append("C.Sprache as SYS_CHANGE_Sprache, ");
                query.Append("TTable.* ");
                // Each fragment ends with a space so the pieces do not run together; without it,
                // "as C" followed by "Left JOIN" would read "as CLeft JOIN".
                query.Append("from CHANGETABLE(CHANGES dbo.KHKArtikelBezeichnung, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKArtikelBezeichnung TTable ");
                // CHANGETABLE exposes only primary key columns, so the join uses all three. For
                // example, with 100 as the starting version and a description edited at version
                // 105, the query yields one row with SYS_CHANGE_VERSION 105, operation 'U' and the
                // current text from TTable.
                query.Append("ON C.Mandant = TTable.Mandant and C.Artikelnummer = TTable.Artikelnummer ");
                query.Append("and C.Sprache = TTable.Sprache ");
                return query.ToString();
            }
        }
    }
}
