/*
 * Holds a fixed data source and a map of field-name lists behind the IResourceDataSource
 * interface. Both are set once in the constructor and returned as-is by the getters.
 * ParentToChildFields is only a named List<string>, so the dictionary's value type can be spelled
 * out without generics.
 */
using System.Collections.Generic;

namespace VelbeRo.OL.SData.CyneVo.Interface
{
    public class ParentToChildFields : List<string>
    {
    }

    public class SimpleResourceDatasource : IResourceDataSource
    {
        private Dictionary<string, ParentToChildFields> _childResourcesParentToChildFields;

        private readonly string _resourceDataSourceQueryOrTable;

        public SimpleResourceDatasource(string DataSourceQueryOrTable, IDictionary<string, ParentToChildFields> ParentToChildFields)
        {
            _resourceDataSourceQueryOrTable = DataSourceQueryOrTable;
            // The cast requires the argument to actually be a Dictionary<string,
            // ParentToChildFields>; another IDictionary implementation throws
            // InvalidCastException, while null passes through as null.
            _childResourcesParentToChildFields = (Dictionary<string, ParentToChildFields>) ParentToChildFields;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get
            {
                // Returns the caller's dictionary instance, so changes made through either
                // reference are seen by both.
                return _childResourcesParentToChildFields;
            }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get
            {
                return _resourceDataSourceQueryOrTable;
            }
        }
    }
}
