/*
 * Exposes Zahlungskond codes with their Bezeichnung from KHKZahlungskonditionen as a searchable,
 * pageable resource without POST, PUT, child resources or a Mandant column.
 */
using Sagede.Shared.Data.Sql.Query;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Interception;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Definitions
{
    public class ZahlungskonditionenResource : VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.AbstractGenericResource, VelbeRo.OL.SData.SageCRMBasisBelegService.Helper.IResourceDataSource
    {

        public ZahlungskonditionenResource() : base("Zahlungskonditionen", "Zahlungskonditionen", true)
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
                // The statement is assembled from two fragments that must join into one valid
                // table reference with its hint. READUNCOMMITTED reads without shared locks, so
                // rows written by open transactions may appear. All rows are returned unfiltered.
                sb.Append("(SELECT Zahlungskond, Bezeichnung FROM KHKZahlungskonditionen BelZkd ");
                sb.Append(" With(Readuncommitted))");
                return sb.ToString();
            }
        }

    }
}
