using Sagede.OfficeLine.Data;
using System.Collections.Generic;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class GenericCommandExtension.
    /// </summary>
    public static class GenericCommandExtension
    {
        /// <summary>
        /// Appends the in parameter with parameter values.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameterValues">The parameter values.</param>
        public static void AppendInParameterWithParameterValues(this IGenericCommand command, List<ParameterFieldValueTypeItem> parameterValues)
        {
            // Parameters are appended in list order, so for positional SQL parameters the list
            // order must match the placeholders. A null list throws.
            for (int i = 0; i < parameterValues.Count; i++)
            {
                command.AppendInParameter(parameterValues[i].ParameterName, parameterValues[i].ValueType, parameterValues[i].Value);
            }
        }
    }
}
