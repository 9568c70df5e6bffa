/*
 * Read-only generic resource listing payment terms, Zahlungskond and Bezeichnung, from
 * KHKZahlungskonditionen.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class ZahlungskonditionenResource : AbstractGenericResource, IResourceDataSource
    {
        public ZahlungskonditionenResource()
            : base("Zahlungskonditionen", "Zahlungskonditionen", true)
        {
            // Only search and paging are permitted, with no post or put.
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
                // No child resources; the empty dictionary is rebuilt on each get.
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
                // No Mandant column and no filter, so every row of the table is returned. The
                // Readuncommitted hint reads without taking shared locks.
                query.Append("(SELECT Zahlungskond, Bezeichnung FROM KHKZahlungskonditionen BelZkd ");
                query.Append(" With(Readuncommitted))");

                return query.ToString();
            }
        }
    }
}
