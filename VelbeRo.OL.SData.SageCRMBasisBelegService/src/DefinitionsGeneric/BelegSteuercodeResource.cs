/*
 * Read-only generic resource listing tax codes as Nummer and Bezeichnung: one constant Steuerfrei
 * row plus every row of KHKBesteuerungsarten.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class BelegSteuercodeResource : AbstractGenericResource, IResourceDataSource
    {
        public BelegSteuercodeResource()
            : base("BelegSteuercode", "BelegSteuercode", true)
        {
            // Only reading is enabled: search and paging on, post and put off.
            CanPost = false;
            CanPut = false;
            CanSearch = true;
            CanPageIndex = true;
            CanPageNext = true;
            CanPagePrevious = true;
        }

        public PropertyDefinition Mandant
        {
            get
            {
                // Each get builds a new Int16 key definition that is read-only, mandatory,
                // filterable and groupable but not sortable.
                return new PropertyDefinition
                {
                    Name = "Mandant",
                    Type = BasicType.BasicInt16Type,
                    IsReadOnly = true,
                    IsMandatory = true,
                    IsUniqueKey = true,
                    CanGet = true,
                    IsNillable = false,
                    CanFilter = true,
                    CanGroup = true,
                    CanSort = false
                };
            }
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // No parent-to-child field mappings; a fresh empty dictionary is returned each
                // time.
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

                // The constant row has Nummer 0. UNION ALL keeps duplicates, so a
                // KHKBesteuerungsarten row that also has Nummer 0 appears next to it rather than
                // replacing it.
                query.Append("(SELECT 0 as Nummer, 'Steuerfrei' as Bezeichnung ");
                query.Append(" Union All ");
                query.Append("SELECT Nummer, Bezeichnung FROM KHKBesteuerungsarten)");
                return query.ToString();
            }
        }
    }
}
