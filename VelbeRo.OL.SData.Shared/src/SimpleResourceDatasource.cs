using System.Collections.Generic;
using VelbeRo.OL.SData.Shared.Visitor;

namespace VelbeRo.OL.SData.Shared
{
    /// <summary>
    /// Sdata Resource used to get data from either tables or queries.
    /// All columns from the data source return are to map directly
    /// to Resource fields.
    /// The datasource can be a simple data table, 
    ///     like "document_head" or "cd_kunde" or even a query in the form of
    ///     "'select article_uuid = art.uuid, nr = art.nr, ... from article as art join article_timestamp as artts using (uuid) where   ...'"
    /// With this simple datasource definition, no database query transformation occur,
    /// and the order of the columns does not matter, and no extra column should be present
    /// but all the required fields of the resource.
    /// With this simple datasource, we can also retrieve only a subset of the resource
    /// Fields, no problem.
    /// One other thing with this datasource object, is that the possibility to declare
    /// ParentKey to associate child resources.
    /// </summary>

    public class SimpleResourceDatasource : VelbeRo.OL.SData.CyneVo.Interface.IResourceDataSource
    {
        /// <summary>
        /// Keyed by child resource name; each value lists the parent key fields that link it to
        /// that child.
        /// </summary>
        private readonly Dictionary<string, ParentToChildFields> _childResourcesParentToChildFields;
        /// <summary>
        /// Either a table name or a quoted select statement, used unchanged with no query
        /// rewriting.
        /// </summary>
        private readonly string _resourceDataSourceQueryOrTable;
        private readonly bool _isMandantInDependentTan;

        public SimpleResourceDatasource(string dataSourceQueryOrTable, IDictionary<string, ParentToChildFields> parentToChildFields, bool isMandantInDependentTan)
        {
            _resourceDataSourceQueryOrTable = dataSourceQueryOrTable;
            // The direct cast throws InvalidCastException for any IDictionary that is not a
            // Dictionary; a null argument passes through as null.
            _childResourcesParentToChildFields = (Dictionary<string, ParentToChildFields>)parentToChildFields;
            _isMandantInDependentTan = isMandantInDependentTan;
        }

        public Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields
        {
            get { return _childResourcesParentToChildFields; }
        }

        public string ResourceDataSourceQueryOrTable
        {
            get { return _resourceDataSourceQueryOrTable; }
        }

        /// <summary>
        /// Passed through as given; this class never reads the flag.
        /// </summary>
        public bool IsMandantInDependentTan
        {
            get { return _isMandantInDependentTan; }
        }
    }
}
