/*
 * Read-only generic resource over the purchasing document types in KHKEKBelegarten whose
 * IstInitialBeleg is -1.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class InitialBelegartenEKResource : AbstractGenericResource, IResourceDataSource
    {
        public InitialBelegartenEKResource()
            : base("InitialBelegartenEK", "InitialBelegartenEK", true)
        {
            // Post and put off; search and all paging directions on.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // No child resources; an empty dictionary is created per call.
                Dictionary<string, ParentToChildFields> d = new Dictionary<string, ParentToChildFields>();
                return d;
            }
        }

        public bool IsMandantInDependedTan { get { return false; } }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                StringBuilder query = new StringBuilder();
                // BelArt.* makes the columns follow the table. The Readuncommitted hint reads
                // without shared locks, so rows from uncommitted transactions can appear.
                query.Append("(Select BelArt.* ");
                query.Append("from KHKEKBelegarten BelArt With(Readuncommitted) Where IstInitialBeleg = -1)");
                return query.ToString();
            }
        }
    }
}
