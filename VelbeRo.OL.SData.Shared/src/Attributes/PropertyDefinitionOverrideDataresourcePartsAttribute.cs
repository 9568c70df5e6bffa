/*
 * Each public property forwards to Get or Set, which take the dictionary key from the calling
 * member's name through CallerMemberName. So the property name is the key. Set also records that
 * name in AttributePropertySet, and readers check that flag before trusting a stored value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VelbeRo.OL.SData.Shared.Attributes
{
    /// <summary>
    /// Overrides parts of a property definition that the factories derive from a data source column.
    /// AttributePropertySet tells which parts were set explicitly, so an explicit false or null also wins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    public class PropertyDefinitionOverrideDataresourcePartsAttribute : Attribute
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Keys must equal the property names exactly, since Set writes under the caller's name and
        /// readers index this map by name.
        /// </summary>
        public IDictionary<string, bool> AttributePropertySet { get; } = new Dictionary<string, bool>
        {
            { "CanFilter", false }, { "CanGet", false }, { "CanPost", false }, { "CanPut", false }, { "CanSort", false },
            { "DefaultValue", false }, { "IsMandatory", false }, { "IsNillable", false }, { "IsReadOnly", false }, { "IsUniqueKey", false },
            { "Label", false }, { "Name", false }
        };

        public bool CanFilter { get => Get<bool>(); set => Set(value); }
        public bool CanGet { get => Get<bool>(); set => Set(value); }
        public bool CanPost { get => Get<bool>(); set => Set(value); }
        public bool CanPut { get => Get<bool>(); set => Set(value); }
        public bool CanSort { get => Get<bool>(); set => Set(value); }
        public string DefaultValue { get => Get<string>(); set => Set(value); }
        public bool IsMandatory { get => Get<bool>(); set => Set(value); }
        public bool IsNillable { get => Get<bool>(); set => Set(value); }
        public bool IsReadOnly { get => Get<bool>(); set => Set(value); }
        public bool IsUniqueKey { get => Get<bool>(); set => Set(value); }
        public string Label { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }

        private T Get<T>([CallerMemberName] string name = null)
        {
            // A part that was never set reads as default(T), for example false for CanGet or null
            // for Label.
            return _values.TryGetValue(name, out var value) ? (T)value : default(T);
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            // Any assignment marks the part as set, even one of false or null.
            AttributePropertySet[name] = true;
            _values[name] = value;
        }
    }
}
