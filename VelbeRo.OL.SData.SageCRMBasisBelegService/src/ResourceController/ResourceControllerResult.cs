/*
 * Holds the SQL fragments, identity flag and parameter list produced by
 * KontokorrentController.BuildQuery for the code that runs them.
 */
using VelbeRo.OL.SData.SageCRMBasisBelegService.Helper;
using System.Collections.Generic;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.ResourceController
{
    /// <summary>
    /// All properties have private setters, so the values are fixed once the constructor has run.
    /// </summary>
    public class ResourceControllerResult
    {
        public string QueryWhere { get; private set; }
        public string FieldPart { get; private set; }
        public string FieldPartValues { get; private set; }
        public bool IsOwningIdentityColumn { get; private set; }
        public List<ParameterFieldValueTypeItem> ParameterValues { get; private set; }

        public ResourceControllerResult(string queryWhere, string fieldPart, string fieldPartValues, bool isOwningIdentityColumn, List<ParameterFieldValueTypeItem> parameterValues)
        {
            QueryWhere = queryWhere;
            FieldPart = fieldPart;
            FieldPartValues = fieldPartValues;
            ParameterValues = parameterValues;
            IsOwningIdentityColumn = isOwningIdentityColumn;
        }
    }
}
