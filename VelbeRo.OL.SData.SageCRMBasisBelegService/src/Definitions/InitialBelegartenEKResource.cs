/*
 * Lists all columns of the KHKEKBelegarten rows whose IstInitialBeleg equals -1, as a searchable,
 * pageable resource without POST, PUT or child resources. It mirrors InitialBelegartenVKResource,
 * which runs the same query on KHKVKBelegarten.
 */
using Sagede.Shared.Data.Sql.Expressions;
using Sagede.Shared.Data.Sql.Query;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Interception;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class InitialBelegartenEKResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        public InitialBelegartenEKResource() : base("InitialBelegartenEK", "InitialBelegartenEK", true)
        {
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }
        public Dictionary<string, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                return new Dictionary<string, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.ParentToChildFields>();
            }
        }
        public bool IsMandantInDependedTan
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
                // BelArt.* passes every table column through, so the resource's columns follow the
                // table layout. The READUNCOMMITTED hint reads without shared locks and can return
                // rows from transactions not yet committed. No Mandant condition is applied.
                sb.Append("(Select BelArt.* ");
                sb.Append("from KHKEKBelegarten BelArt With(Readuncommitted) Where IstInitialBeleg = -1)");
                return sb.ToString();
            }
        }

    }




}
