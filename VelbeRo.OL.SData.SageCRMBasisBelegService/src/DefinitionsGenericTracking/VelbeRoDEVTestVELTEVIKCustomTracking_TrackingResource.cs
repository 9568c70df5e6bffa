/*
 * Defines the change feed for the table VelbeRoDEVTestVELTEVIKCustomTracking. The query lists
 * every key changed after the version in the $[LAST_SYNCHRONIZATION_VERSION] token, with its
 * operation, versions and context, followed by the row's current columns. The layout matches the
 * child tracking resource, except that the key here is Mandant plus ID.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.Shared;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.Shared.Attributes;



namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGenericTracking
{
    public class VelbeRoDEVTestVELTEVIKCustomTracking_TrackingResource : AbstractGenericResourceTracking, IResourceDataSource
    {


        public VelbeRoDEVTestVELTEVIKCustomTracking_TrackingResource()
            : base("VelbeRoDEVTestVELTEVIKCustomTracking_Tracking", "VelbeRoDEVTestVELTEVIKCustomTracking_Tracking", true)
        {

            CanPost = true;
            CanPut = true;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;


        }
        /// <summary>
        /// Change tracking versions are bigint, hence Int64. The property is marked read-only,
        /// mandatory, non-nillable and the unique key.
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
// C.Mandant and C.ID come from the change table and are renamed SYS_CHANGE_Mandant and
// SYS_CHANGE_ID, so the key survives when the joined row is gone.
sb.Append("(Select C.SYS_CHANGE_VERSION, c.SYS_CHANGE_CREATION_VERSION, C.SYS_CHANGE_OPERATION, cast(C.SYS_CHANGE_CONTEXT as VARCHAR(128)) as Context, C.Mandant as SYS_CHANGE_Mandant, C.ID as SYS_CHANGE_ID, TTable.* ");
// Only changes after the given version are returned. If that version lies below the table's
// minimum valid version, SQL Server rejects the call. Example: a version of 200 with an insert at
// 201 returns operation I.
sb.Append("from CHANGETABLE(CHANGES VelbeRoDEVTestVELTEVIKCustomTracking, $[LAST_SYNCHRONIZATION_VERSION] ) as C ");
// The outer join keeps deletions, which have no row left in the table and so show NULL in every
// TTable column.
sb.Append("Left JOIN VelbeRoDEVTestVELTEVIKCustomTracking TTable ");
sb.Append("ON C.Mandant = TTable.Mandant and C.ID = TTable.ID) ");

                return sb.ToString();
            }
        }
    }
}
