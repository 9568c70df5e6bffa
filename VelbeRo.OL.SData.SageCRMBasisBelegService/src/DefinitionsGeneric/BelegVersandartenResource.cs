/*
 * Read-only generic resource listing shipping methods taken from KHKGruppen rows of one group
 * type, with a Mandant key property.
 */
using System.Collections.Generic;
using System.Text;
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.DefinitionsGeneric
{
    public class BelegVersandartenResource : AbstractGenericResource, IResourceDataSource
    {
        public BelegVersandartenResource()
            : base("BelegVersandarten", "BelegVersandarten", true)
        {
            // Searchable and pageable, with post and put disabled.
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
                // A new Mandant definition per get: Int16 unique key, mandatory, read-only,
                // filterable, groupable, not sortable.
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
                // Always an empty new dictionary, so no child resources are linked.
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

                // Gruppe is exposed under the name Versand, and only rows with Typ 40008 are read;
                // Mandant is returned as a column, not filtered here.
                query.Append("(Select Mandant, Gruppe as Versand, Bezeichnung from KHKGruppen where Typ = 40008)");

                return query.ToString();
            }
        }
    }
}
