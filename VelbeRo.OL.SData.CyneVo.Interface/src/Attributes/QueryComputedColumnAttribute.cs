/*
 * A stateless marker attribute that can be applied once to a property or parameter and is not
 * inherited.
 */
using System;

namespace VelbeRo.OL.SData.CyneVo.Interface.Attributes
{

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class QueryComputedColumnAttribute : Attribute
    {
        public QueryComputedColumnAttribute()
        {
        }
    }

}
