/*
 * Carries a source table name for a class or parameter, allowed at most once per target and not
 * inherited.
 */
using System;

namespace VelbeRo.OL.SData.SageCRMIntegration.Helper.Attributes
{

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
public class UserFieldsSourceAttribute : Attribute
{
    public string SourceTablename { get; set; }
}
}
