/*
 * Offers the change-tracking feed of dbo.KHKArtikelStueckliste, keyed by Mandant, Stueckliste,
 * Element and AuspraegungID. The constructor turns on posting, putting, search and the three
 * paging modes. ResourceDataSourceQueryOrTable returns SQL whose starting version is the
 * $[LAST_SYNCHRONIZATION_VERSION] token. The Int64 property of that name describes it, and a
 * number must replace the token before the query can run.
 */
namespace garvitra.dev.SData.OLSageCRMIntegration.DefinitionsGenericTracking
{
    #region Imports
    using global::System.Text;
    using global::Sagede.Shared.SData.Schema;
    using global::garvitra.dev.SData.OLSageCRMIntegration.Helper;
    using System.Collections.Generic;
    #endregion
    public class ArtikelStueckliste_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public ArtikelStueckliste_TrackingResource()
            : base("ArtikelStueckliste_Tracking", "ArtikelStueckliste_Tracking", true)
        {
            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        /// <summary>
        /// Each read creates a new definition. A bigint change version fits Int64, and the value
        /// may not be null.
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
        /// <summary>
        /// A new empty dictionary on each get; no child resources are linked.
        /// </summary>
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
                // SYS_CHANGE_OPERATION is 'I', 'U' or 'D' for each changed bill-of-materials row
                // since the starting version.
                query.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, ");
                // The key columns are renamed so TTable.* can still bring its own Mandant,
                // Stueckliste, Element and AuspraegungID without duplicate column names.
                query.Append("C.Mandant as SYS_CHANGE_Mandant, C.Stueckliste as SYS_CHANGE_Stueckliste, ");
                query.Append("C.Element as SYS_CHANGE_Element, ");
                query.Append("C.AuspraegungID as SYS_CHANGE_AuspraegungID, ");
                query.Append("TTable.* ");
                query.Append("from CHANGETABLE(CHANGES dbo.KHKArtikelStueckliste, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                query.Append("Left JOIN KHKArtikelStueckliste TTable ");
                // The join matches on all four key columns. A row deleted after the starting
                // version still appears, with operation 'D' and NULL in every TTable column.
                query.Append("ON C.Mandant = TTable.Mandant and C.Stueckliste = TTable.Stueckliste ");
                query.Append("and C.Element = TTable.Element ");
                query.Append("and C.AuspraegungID = TTable.AuspraegungID ");
                return query.ToString();
            }
        }
    }
}
