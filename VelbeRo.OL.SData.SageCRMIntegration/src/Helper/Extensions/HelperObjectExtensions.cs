/*
 * Reads a property value by reflection along a dotted path, such as "Customer.Address.City". It
 * returns null as soon as an object on the way is null or has no public property with that name.
 */
using System;
using System.Reflection;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Extensions
{
    public static class HelperObjectExtensions
    {
        public static object GetPropValue(this object obj, string name)
        {
            foreach (string part in name.Split('.'))
            {
                if (ReferenceEquals(obj, null)) return null;
                Type type = obj.GetType();
                PropertyInfo info = type.GetProperty(part);
                if (ReferenceEquals(info, null)) return null;
                obj = info.GetValue(obj, null);
            }

            return obj;
        }

        public static T GetPropValue<T>(this object obj, string name) //overloaded, maybe cast to wished output type
        {
            object retval = GetPropValue(obj, name);   
            // A null result gives default(T), so a missing int path reads 0; a value of another
            // type throws InvalidCastException.
            return ReferenceEquals(retval, null) ? default(T) : (T)retval;
        }
    }
}
