/*
 * Holds a resource's data source query or table name, its child resources' parent-to-child field
 * mappings, and the IsMandantInDependedTan flag.
 */
using System.Collections.Generic;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public class SimpleResourceDatasource : IResourceDataSource
    {
        public SimpleResourceDatasource(string dataSourceQueryOrTable, IDictionary<string, ParentToChildFields> parentToChildFields, bool isMandantInDependedTan)
        {
            this.ResourceDataSourceQueryOrTable = dataSourceQueryOrTable;
            // The cast throws InvalidCastException for any IDictionary that is not a Dictionary;
            // null passes through unchanged.
            this.ChildResourcesParentToChildFields = (Dictionary<string, ParentToChildFields>)parentToChildFields;
            this.IsMandantInDependedTan = isMandantInDependedTan;
        }
        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields { get; private set; }
        public string ResourceDataSourceQueryOrTable { get; private set; }
        public bool IsMandantInDependedTan { get; private set; }
    }
}
