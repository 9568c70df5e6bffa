/*
 * Defines a read-only SData resource that lists changes to KHKAnsprechpartner since a
 * client-supplied version, using SQL Server change tracking. Each change record is left-joined to
 * the current contact row by Mandant and Nummer, so the result carries both the change metadata
 * and the present column values.
 */
using System.Text;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.DefinitionsGenericTracking
{
    public class Ansprechpartner_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {
        public Ansprechpartner_TrackingResource()
        : base("Ansprechpartner_Tracking", "Ansprechpartner_Tracking", true)
        {
            // Read-only resource that can be searched and paged by index, next and previous.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }


        /// <summary>
        /// A new definition is returned on each read. It is an Int64 that cannot be null, because
        /// change-tracking versions are bigint values and the query needs a concrete number.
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
        /// Always a new, empty dictionary, so no child resource is linked.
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
                // Mandant and Nummer are taken from the change table rather than TTable. For a
                // deleted contact the join finds no row and TTable.* is all NULL, yet the key
                // survives in SYS_CHANGE_Mandant and SYS_CHANGE_Nummer.
                sb.Append("Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, C.Mandant as SYS_CHANGE_Mandant, C.Nummer as SYS_CHANGE_Nummer, TTable.* ");
                // The token is replaced with the caller's last version before execution. For
                // example, a value of 1200 returns only contacts changed in versions above 1200.
                sb.Append("from CHANGETABLE(CHANGES dbo.KHKAnsprechpartner, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
                sb.Append("Left JOIN KHKAnsprechpartner TTable ");
                
                sb.Append("ON C.Mandant = TTable.Mandant and C.Nummer = TTable.Nummer ");
                return sb.ToString();
            }
        }
    }
}
