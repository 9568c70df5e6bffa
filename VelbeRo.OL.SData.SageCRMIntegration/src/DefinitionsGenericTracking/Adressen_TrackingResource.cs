/*
 * Defines a read-only SData resource that lists rows of KHKAdressen changed since a given version,
 * using SQL Server change tracking. The query joins each change record back to the current address
 * row. The LAST_SYNCHRONIZATION_VERSION property describes the 64-bit version value that picks the
 * starting point.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Adressen_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {

        #region construction

        public Adressen_TrackingResource()
        : base("Adressen_Tracking", "Adressen_Tracking", true)
        {
            // Disallows post and put, and allows search plus index, next and previous paging.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        #endregion

        #region properties

        /// <summary>
        /// Built anew on each read. It is a read-only, non-nillable, mandatory Int64 key, which
        /// matches the bigint versions that change tracking uses.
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
        /// Each read returns a new, empty dictionary, so this resource has no child resources.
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
                // The key is taken from the change table as SYS_CHANGE_Mandant and
                // SYS_CHANGE_Adresse because the left join leaves every TTable column NULL for a
                // deleted address. SYS_CHANGE_OPERATION tells insert, update and delete apart.
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, C.Adresse as SYS_CHANGE_Adresse, TTable.* ");
                // The $[LAST_SYNCHRONIZATION_VERSION] token is not SQL and must be replaced by a
                // version number before the statement runs. CHANGETABLE then yields only changes
                // made after that version.
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKAdressen, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sb.Append("Left JOIN KHKAdressen TTable ");
                
                sb.Append("ON C.Mandant = TTable.Mandant and C.Adresse = TTable.Adresse ");
                return sb.ToString();
            }
        }
        #endregion
    }
}
