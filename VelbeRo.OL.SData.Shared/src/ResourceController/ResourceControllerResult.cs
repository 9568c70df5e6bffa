/*
 * Immutable carrier for what BuildQuery produces: the row filter, the column list, the values
 * list, the identity flag and the typed parameters.
 */
using System.Collections.Generic;

namespace VelbeRo.OL.SData.Shared.ResourceController
{
    public class ResourceControllerResult
    {
        public string QueryWhere { get; }
        public string FieldPart { get;  }
        public string FieldPartValues { get; }
        public bool IsOwningIdentityColumn { get; }
        /// <summary>
        /// Values for the @-placeholders in FieldPartValues, named by field.
        /// </summary>
        public List<ParameterFieldValueTypeItem> ParameterValues { get; }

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
