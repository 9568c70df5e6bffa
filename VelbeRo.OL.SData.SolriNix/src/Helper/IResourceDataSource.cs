/*
 * An internal contract, visible only in this assembly, exposing child link fields,
 * IsMandantInDependedTAN and a SQL query or table name.
 */
using System.Collections.Generic;

namespace VelbeRo.OL.SData.SolriNix.Helper
{
    internal interface IResourceDataSource
    {
        Dictionary<string, ParentToChildFields> ChildResourcesParentToChildFields { get; }

        bool IsMandantInDependedTAN { get; }

        string ResourceDataSourceQueryOrTable { get; }
    }
}
