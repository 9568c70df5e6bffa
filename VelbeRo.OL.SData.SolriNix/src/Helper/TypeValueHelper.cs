/*
 * Converts between .NET types and the types named by SData basic type names.
 */
using System;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SolriNix.Helper
{
    public class TypeValueHelper
    {
        public static object GetDefaultValue(Type t)
        {
            // For example, int gives 0 and bool gives false; reference types fall through to null.
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }

            return null;
        }

        public static object ConvertToOfficeLineValue(string BasicTypeName, object SourceValue)
        {
            Type targetType = BasicType.FromString(BasicTypeName).SystemType;
            object targetValue = null;

            if (SourceValue != null)
            {
                if (targetType == typeof(bool))
                {
                    // Booleans become the integers -1 and 0. SourceValue must then be a boxed
                    // bool, so a string such as "true" throws InvalidCastException.
                    targetValue = ((bool)SourceValue) ? -1 : 0;
                }
                else
                {
                    // Convert.ChangeType throws when the value cannot be converted, for instance a
                    // non-numeric string into an integer type.
                    targetValue = Convert.ChangeType(SourceValue, targetType);
                }
            }

            return targetValue;
        }

    }
}
