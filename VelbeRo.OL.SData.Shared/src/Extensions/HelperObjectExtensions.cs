using System;
using System.Reflection;

namespace VelbeRo.OL.SData.Shared.Extensions
{
    /// <summary>
    /// Class HelperObjectExtensions.
    /// </summary>
    public static class HelperObjectExtensions
    {
        /// <summary>
        /// Gets the property value by extracting the value falling into "name" property from the type.
        /// </summary>
        /// <param name="obj">Instance of the somehow type.</param>
        /// <param name="name">The name of the property.</param>
        /// <returns>A value of any type.</returns>
        public static object GetPropValue(this object obj, String name)
        {
            // Walks a dotted path, for example "A.B.C" reads obj.A.B.C. Any null along the way or
            // any unknown member yields null instead of throwing.
            foreach (String part in name.Split('.'))
            {
                if (obj == null)
                {
                    return null;
                }

                Type type = obj.GetType();
                // Only public instance properties are found; an ambiguous match on an overloaded
                // indexer throws.
                PropertyInfo info = type.GetProperty(part);
                if (info == null)
                {
                    return null;
                }

                obj = info.GetValue(obj, null);
            }

            return obj;
        }

        /// <summary>
        /// Gets the property value of type t.
        /// </summary>
        /// <typeparam name="T">generic property type.</typeparam>
        /// <param name="obj">instance of the real type.</param>
        /// <param name="name">name of the property.</param>
        /// <returns>actual value of this property.</returns>
        public static T GetPropValue<T>(this object obj, String name)
        {
            // A missing value becomes default(T), so a value type gets 0 or false rather than
            // null.
            object retval = GetPropValue(obj, name);
            if (retval == null)
            {
                return default(T);
            }

            // throws InvalidCastException if types are incompatible
            return (T)retval;
        }
    }
}
