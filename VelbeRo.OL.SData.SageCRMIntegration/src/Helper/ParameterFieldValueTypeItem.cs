/*
 * Carries a parameter's name, its value, and its .NET type.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper
{
    public class ParameterFieldValueTypeItem
    {
        internal string ParameterName { get; set; }
        internal object Value { get; set; }
        internal System.Type ValueType { get; set; }
    }
}
