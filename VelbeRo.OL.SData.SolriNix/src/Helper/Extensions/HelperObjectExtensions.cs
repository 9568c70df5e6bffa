/*
 * Reads property values by reflection along a dotted path; the factory uses it to read resource
 * templates and override attributes.
 */
using System;

namespace VelbeRo.OL.SData.SolriNix.Helper.Extensions
{
    public static class HelperObjectExtensions
    {
        public static object GetPropValue(this object obj, string name)
        {
            // For "A.B" it reads A from obj, then B from that result; a missing property or a null
            // midway returns null.
            foreach (var part in name.Split('.'))
            {
                if (obj == null) { return null; }

                Type type = obj.GetType();
                System.Reflection.PropertyInfo info = type.GetProperty(part);
                if (info == null) { return null; }

                obj = info.GetValue(obj, null);
            }
            return obj;
        }

        public static T GetPropValue<T>(this object obj, string name)
        {
            object retval = obj.GetPropValue(name);

            // So a missing property read as bool gives false.
            if (retval == null) { return default(T); }

            // throws InvalidCastException if types are incompatible
            return (T)retval;
        }
    }
}
