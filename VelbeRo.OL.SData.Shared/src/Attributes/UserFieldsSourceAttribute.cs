using System;

namespace VelbeRo.OL.SData.Shared.Attributes
{
    /// <summary>
    /// Names the table whose user fields a service resource carries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class UserFieldsSourceAttribute : Attribute
    {
        public string SourceTablename { get; set; }
    }

    /// <summary>
    /// Marks the property of a resource that holds its user table's tan column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class UserTableTanColumnAttribute : Attribute
    {
    }
}
