/*
 * Marker attribute with no data, allowed at most once on a property or parameter and not
 * inherited.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class QueryComputedColumnAttribute: Attribute
    {
    }
}
