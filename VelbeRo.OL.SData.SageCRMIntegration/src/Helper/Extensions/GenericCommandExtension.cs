using System.Collections.Generic;
using Sagede.OfficeLine.Data;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions
{
    /// <summary>
    /// Passes values as command parameters rather than concatenated SQL text.
    /// </summary>
    public static class GenericCommandExtension
    {
        /// <summary>
        /// Add multiple parameters with their assigned values to the command (prevent sql injections 
        /// </summary>
        /// <param name="command">The command object instance to use.</param>
        /// <param name="parameterValues">Parameters object list to assign (count!).</param>
        public static void AppendInParameterWithParameterValues(this IGenericCommand command, List<ParameterFieldValueTypeItem> parameterValues)
        {
            //register given parameters
            for (int inParamCount = 0; inParamCount < parameterValues.Count; inParamCount++)
            {
                // Parameters are appended in list order; callers whose SQL uses positional markers
                // rely on that order.
                command.AppendInParameter(parameterValues[inParamCount].ParameterName,
                    parameterValues[inParamCount].ValueType, parameterValues[inParamCount].Value);
            }
        }
    }
}
