using System;
using System.Collections.Generic;

using Sagede.OfficeLine.Data;

namespace VelbeRo.OL.SData.SolriNix.Helper.Extensions
{
    public static class GenericCommandExtension
    {
        /// <summary>
        /// Method Appends the information for the in parameters
        /// given by the colection of Parameters.
        /// </summary>
        /// <param name="command">command information</param>
        /// <param name="parameterValues">given parameter array</param>
        public static void AppendInParameterWithParameterValues(
            this IGenericCommand command,
            List<ParameterFieldValueTypeItem> parameterValues)
        {
            // Parameters are appended in list order. A null list throws.
            for (int i = 0; i < parameterValues.Count; i++)
            {
                command.AppendInParameter(
                    parameterValues[i].ParameterName,
                    parameterValues[i].ValueType,
                    parameterValues[i].Value);
            }
        }        
    }
}
