/*
 * Carries the pieces built by KontokorrentController.BuildQuery to its caller: the condition text,
 * the column part, the Values part, the identity flag and the parameter list. All of them are set
 * once in the constructor and are read-only from outside.
 */
using System.Collections.Generic;
using VelbeRo.OL.SData.SageCRMIntegration.Helper;

namespace VelbeRo.OL.SData.SageCRMIntegration.ResourceController
{
    public class ResourceControllerResult
    {
        public string QueryWhere { get; private set; }

        public string FieldPart { get; private set; }
        public string FieldPartValues { get; private set; }
        public bool IsOwningIdentityColumn { get; private set; }

        /// <summary>
        /// Holds the same list instance that BuildQuery filled, so changes made through it affect
        /// that instance.
        /// </summary>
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
