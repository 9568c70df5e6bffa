using System;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Schema;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class TypeValueHelper.
    /// </summary>
    public class TypeValueHelper
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>System.Object.</returns>
        public static Object GetDefaultValue(Type t)
        {
            // Value types give their zeroed instance, for example 0 for int; reference types give
            // null.
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }

            return null;
        }

        /// <summary>
        /// Converts to officeline value.
        /// </summary>
        /// <param name="basicTypeName">Name of the basic type.</param>
        /// <param name="sourceValue">The source value.</param>
        /// <returns>System.Object.</returns>
        public static object ConvertToOfficeLineValue(string basicTypeName, object sourceValue)
        {
            // Throws for an unknown type name even when sourceValue is null.
            Type type = BasicType.FromString(basicTypeName).SystemType;
            Object value = null;

            if (sourceValue != null)
            {
                if (type == typeof(bool))
                {
                    // Booleans are stored as -1 or 0, matching ToOlDbBooleanValue, but here as a
                    // boxed int rather than a short. sourceValue must already be a bool, or the
                    // cast throws.
                    value = ((bool)sourceValue) ? -1 : 0;
                }
                else
                {
                    // Uses the current culture, so strings such as "1,5" convert differently
                    // depending on the thread culture.
                    value = Convert.ChangeType(sourceValue, type);
                }
            }

            return value;
        }
    }
}
