/*
 * Read-only generic resource that lists Mandant, Land and Bezeichnung from KHKLieferschwellen,
 * with an explicit Mandant property definition.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class BelegSteuerEULandResource : AbstractGenericResource, IResourceDataSource
    {
        public BelegSteuerEULandResource()
            : base("BelegSteuerEULand", "BelegSteuerEULand", true)
        {
            // No create or update; only search and paging are allowed.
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
                // A new definition on every get: Int16, read-only, mandatory, unique key,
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
                // Empty on every call, so the resource has no child resources.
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

                // The subquery itself does not filter by Mandant; it returns the rows of all
                // Mandanten.
                query.Append("(Select Mandant, Land, Bezeichnung FROM KHKLieferschwellen)");

                return query.ToString();
            }
        }
    }
}
