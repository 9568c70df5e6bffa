using System;

namespace VelbeRo.OL.SData.Shared.Attributes
{
    /// <summary>
    /// Gibt an, dass das Property intern behandelt wird.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class InternalPropertyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalPropertyAttribute"/> class.
        /// </summary>
        public InternalPropertyAttribute()
        {
        }
    }
}
