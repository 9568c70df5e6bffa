/*
 * Defines a read-only SData resource that lists changes to KHKKontokorrent since a client-supplied
 * version, using SQL Server change tracking. Each change record is left-joined to the current
 * account row by Mandant and Kto. Deleted accounts therefore still appear, with only their
 * change-table key filled.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Kontokorrent_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Kontokorrent_TrackingResource()
        : base("Kontokorrent_Tracking", "Kontokorrent_Tracking", true)
        {
            // Read only. Search and index, next and previous paging are enabled.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// A new definition on each read. It describes the bigint version as a read-only,
        /// mandatory, non-nillable Int64 key.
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
        /// Returns a new empty dictionary every time, so there are no child resources.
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
                // The key is selected from C as SYS_CHANGE_Mandant and SYS_CHANGE_Kto. For
                // example, a deleted account 70001 yields operation D, SYS_CHANGE_Kto 70001 and
                // NULL in every TTable column.
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, c.Kto as SYS_CHANGE_Kto, TTable.* ");
                // The $[...] token is not valid SQL and must become a concrete version number
                // before execution.
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKKontokorrent, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sb.Append("Left JOIN KHKKontokorrent TTable ");
                
                sb.Append("ON C.Mandant =  TTable.Mandant and C.Kto = TTable.Kto ");
                return sb.ToString();
            }
        }
    }
}
