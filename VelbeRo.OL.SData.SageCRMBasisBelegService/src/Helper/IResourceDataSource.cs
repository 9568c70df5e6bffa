/*
 * Exposes, read-only, a query or table text, the IsMandantInDependedTan flag, and
 * ParentToChildFields mappings keyed by string.
 */
using System.Diagnostics.CodeAnalysis;
using Sagede.Shared.SData.Schema;
using System.Collections.Generic;
using Sagede.Shared.SData;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.Helper
{
  internal interface IResourceDataSource
  {
    Dictionary<string, ParentToChildFields>  ChildResourcesParentToChildFields { get; }
    bool IsMandantInDependedTan { get; }
    string ResourceDataSourceQueryOrTable { get;  }
  }
}
