/*
 * Defines a read-only SData resource that lists changes to KHKArtikelBezeichnung since a supplied
 * version, using SQL Server change tracking. The table's key has three parts, so the change
 * records carry Mandant, Artikelnummer and Sprache. The join back to the current rows needs all
 * three parts.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class ArtikelBezeichnung_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelBezeichnung_TrackingResource()
        : base("ArtikelBezeichnung_Tracking", "ArtikelBezeichnung_Tracking", true)
        {
            // No post or put; searching and index, next and previous paging are allowed.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// Recreated on each read. It is an Int64, non-nillable, read-only key that can be
        /// filtered, grouped and sorted, sized for bigint change-tracking versions.
        /// </summary>
        public PropertyDefinition LAST_SYNCHRONIZATION_VERSION
        {
            get
            {
                return (new PropertyDefinition()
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
                });

            }
        }
        /// <summary>
        /// Returns a fresh empty dictionary, so there are no child resources.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                var d = new System.Collections.Generic.Dictionary<string, ParentToChildFields>();
                return d;
            }
        }

        public bool IsMandantInDependedTan => false;

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // The key parts come from the change table because TTable columns are NULL when
                // the description row has been deleted.
                sb.Append("C.Mandant as SYS_CHANGE_Mandant, C.Artikelnummer as SYS_CHANGE_Artikelnummer, ");
                sb.Append("C.Sprache as SYS_CHANGE_Sprache, ");
                sb.Append("TTable.* ");
                // The token must be replaced by a numeric version before execution; CHANGETABLE
                // then reports only changes after it.
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKArtikelBezeichnung, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sb.Append("Left JOIN KHKArtikelBezeichnung TTable ");
                // All three key parts must match. For example, joining without Sprache would pair
                // one change with every language's description of the same article.
                sb.Append("ON C.Mandant = TTable.Mandant and C.Artikelnummer = TTable.Artikelnummer ");
                sb.Append("and C.Sprache = TTable.Sprache ");
                return sb.ToString();
            }
        }
    }
}
