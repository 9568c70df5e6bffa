/*
 * Defines a change-feed resource for the table VelbeRoDEVTestVELTEVIKCustomChildTracking using SQL
 * Server change tracking. The query returns one row per key changed after the version given in the
 * $[LAST_SYNCHRONIZATION_VERSION] token, which has the same name as the property below. Each row
 * is joined to the table row's current columns.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.Attributes;



namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGenericTracking
{
    public class VelbeRoDEVTestVELTEVIKCustomChildTracking_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {


        public VelbeRoDEVTestVELTEVIKCustomChildTracking_TrackingResource()
            : base("VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking", "VelbeRoDEVTestVELTEVIKCustomChildTracking_Tracking", true)
        {

            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;


        }
        /// <summary>
        /// Int64 because change tracking versions are bigint. The property is read-only, mandatory,
        /// non-nillable and the unique key.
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
                    CanGroup = true

                };
            }
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                Dictionary<string, ParentToChildFields> childResourcesParentToChildFields = new Dictionary<string, ParentToChildFields>();
                 return childResourcesParentToChildFields;
            }

        }

        public bool IsMandantInDependentTan
        {
            get
            {
                return false;
            }
        }

		public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder sb = new StringBuilder();
// Mandant and ChildID are taken from the change table and aliased as SYS_CHANGE_Mandant and
// SYS_CHANGE_ID, so a deleted row still reports its key. The context is cast from binary to text.
sb.Append("(Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, C.ChildID as SYS_CHANGE_ID, TTable.* ");
// CHANGETABLE lists changes made after the given version. A version older than the table's
// CHANGE_TRACKING_MIN_VALID_VERSION makes SQL Server raise an error. Example: a client
// synchronised at 100 whose row was updated at 105 gets SYS_CHANGE_VERSION 105 and operation U.
sb.Append("from CHANGETABLE(CHANGES VelbeRoDEVTestVELTEVIKCustomChildTracking, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
// The left join keeps delete rows (operation D), whose TTable columns are all NULL.
sb.Append("Left JOIN VelbeRoDEVTestVELTEVIKCustomChildTracking TTable ");
sb.Append("ON C.Mandant = TTable.Mandant and C.ChildID = TTable.ChildID) ");

                return sb.ToString();
            }
        }
    }
}
