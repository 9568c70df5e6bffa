/*
 * Property grid attributes whose category, display name and description texts are looked up when
 * they are read instead of being fixed in the attribute. The first three store a type and a key
 * and hand them to LocalizedResolver, which calls that type's public static
 * GetLocalizedString(string) by reflection. The enum attribute instead holds a German and an
 * English text and picks one by the current culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace VELTEVIK.Types
{
    /// <summary>
    /// Property grid texts looked up through the static GetLocalizedString(key) of the given type
    /// (the key itself when the type has none).
    /// </summary>
    internal static class LocalizedResolver
    {
        public static string Resolve(Type type, string key)
        {
            // FlattenHierarchy lets a derived type use a static GetLocalizedString declared on a
            // base class. Only a method taking exactly one string matches; otherwise, or with a
            // null type, the key itself is returned. Example: Resolve(typeof(ProcessBase), "Name")
            // under a German culture gives "1. Anzeigename".
            MethodInfo method = type == null ? null : type.GetMethod("GetLocalizedString", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy, null, new Type[] { typeof(string) }, null);
            return method == null ? key : (string)method.Invoke(null, new object[] { key });
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        private readonly Type _Type;

        public LocalizedCategoryAttribute(Type type, string key) : base(key)
        {
            _Type = type;
        }

        /// <summary>
        /// CategoryAttribute calls this override when its Category is read, passing the key given
        /// to the base constructor.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return LocalizedResolver.Resolve(_Type, value);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly Type _Type;
        private readonly string _Key;

        public LocalizedDisplayNameAttribute(Type type, string key) : base(key)
        {
            _Type = type;
            _Key = key;
        }

        /// <summary>
        /// The text is resolved on every read, so it follows the current culture; the key given to
        /// the base constructor is not used by this getter.
        /// </summary>
        public override string DisplayName
        {
            get { return LocalizedResolver.Resolve(_Type, _Key); }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type _Type;
        private readonly string _Key;

        public LocalizedDescriptionAttribute(Type type, string key) : base(key)
        {
            _Type = type;
            _Key = key;
        }

        public override string Description
        {
            get { return LocalizedResolver.Resolve(_Type, _Key); }
        }
    }

    /// <summary>
    /// Enum member text in German and English; the language follows the current culture as in
    /// GlobalLocalizedStrings.Localize.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedEnumDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _German;
        private readonly string _English;

        /// <summary>
        /// The English text also goes to the base constructor as the stored description value.
        /// </summary>
        public LocalizedEnumDescriptionAttribute(string de, string en) : base(en)
        {
            _German = de;
            _English = en;
        }

        public override string Description
        {
            // Any culture whose name starts with "de", such as de-DE or de-CH, gets the German
            // text; every other culture gets English.
            get { return CultureInfo.CurrentCulture.Name.StartsWith("de") ? _German : _English; }
        }
    }
}
