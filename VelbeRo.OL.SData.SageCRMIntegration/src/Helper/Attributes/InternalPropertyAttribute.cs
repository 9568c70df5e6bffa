/*
 * Data-free marker attribute, at most one per property or parameter and not inherited.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class InternalPropertyAttribute : Attribute
    {
        public InternalPropertyAttribute()
        {

        }
    }
}
