using System;
using System.ComponentModel;

namespace VELTEVIK.Types.PropertyGridEditors
{
	/// <summary>
	/// TypeConverter for Connections
	/// </summary>
	public class ConnectionTypeConverter : TypeConverter
	{
		/// <summary>
		/// Determines whether this instance [can convert to] the specified destination type-
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="destinationType">Type of the destination.</param>
		/// <returns>
		/// 	<c>true</c> if this instance [can convert to] the specified destination type; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Only string display is supported; any other target returns "(none)".
			return (typeof(string) == destinationType);
		}


		/// <summary>
		/// Converts to.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="value">The value.</param>
		/// <param name="destinationType">Type of the destination.</param>
		/// <returns>the stringrepresentation if desired or "(none)"</returns>
		public override object ConvertTo(ITypeDescriptorContext context,
		 System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (typeof(string) == destinationType)
			{
				ConnectionBase sp = value as ConnectionBase;
				if (sp != null)
				{
					return sp.Name;
				}
			}
			// Also returned for a null or non-connection value.
			return "(none)";
		}
	}

	/// <summary>
	/// TypeConverter for enum fields
	/// </summary>
	public class EnumTypeConverter : EnumConverter
	{
		/// <summary>
		/// Kept so reflection can look up the enum fields and their DescriptionAttribute.
		/// </summary>
		Type m_EnumType;

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumTypeConverter"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		public EnumTypeConverter(Type type) : base(type)
		{
			m_EnumType = type;
		}

		/// <summary>
		/// Determines whether this instance [can convert to] the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="destType">Type of the dest.</param>
		/// <returns>
		/// 	<c>true</c> if this instance [can convert to] the specified context; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			return destType == typeof(string);
		}

		/// <summary>
		/// Converts the given value to the specified type.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context that can be used to extract additional information about the enum.</param>
		/// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The Object to convert.</param>
		/// <param name="destType">The Type to convert the value parameter to.</param>
		/// <returns>An Object that represents the converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
		 object value, Type destType)
		{
			// Shows the DescriptionAttribute text when present, otherwise the enum name.
			// Enum.GetName returns null for an undefined value, which makes GetField throw.
			DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(m_EnumType.GetField(Enum.GetName(m_EnumType, value)), typeof(DescriptionAttribute));

			return attr != null ? attr.Description : value.ToString();
		}

		/// <summary>
		/// Determines whether this instance [can convert from] the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="srcType">Type of the src.</param>
		/// <returns>
		/// 	<c>true</c> if this instance [can convert from] the specified context; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
		{
			return srcType == typeof(string);
		}

		/// <summary>
		/// Converts the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="value">The value.</param>
		/// <returns>The enum value matching the description or the name</returns>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Matching descriptions come first; a string matching no description is parsed as the
			// enum name and throws if none matches.
			foreach (System.Reflection.FieldInfo fi in m_EnumType.GetFields())
			{
				DescriptionAttribute dna = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

				if ((dna != null) && ((string)value == dna.Description))
					return Enum.Parse(m_EnumType, fi.Name);
			}

			return Enum.Parse(m_EnumType, (string)value);
		}
	}

	/// <summary>
	/// TypeConverter for Processes
	/// </summary>
	public class ProcessTypeConverter : TypeConverter
	{
		/// <summary>
		/// Determines whether this instance [can convert to] the specified destination type-
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="destinationType">Type of the destination.</param>
		/// <returns>
		/// 	<c>true</c> if this instance [can convert to] the specified destination type; otherwise, <c>false</c>.
		/// </returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// int yields the process ID for callers that need the key instead of the name.
			return (destinationType == typeof(string) || destinationType == typeof(int));
		}


		/// <summary>
		/// Converts to.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="value">The value.</param>
		/// <param name="destinationType">Type of the destination.</param>
		/// <returns>the stringrepresentation or ID if desired or "(none)"</returns>
		public override object ConvertTo(ITypeDescriptorContext context,
		 System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (typeof(string) == destinationType)
			{
				ProcessBase sp = value as ProcessBase;
				if (sp != null)
				{
					return sp.Name;
				}
			}
			else if (typeof(int) == destinationType)
			{
				ProcessBase sp = value as ProcessBase;
				if (sp != null)
				{
					return sp.ID;
				}
			}
			// Returned for any other type, and also for a null value when int was requested, so
			// callers asking for int may receive a string.
			return "(none)";
		}
	}


	/// <summary>
	/// YesNoTypeConverter
	/// </summary>
	/// <remarks>
	/// Fields with data type boolean are by default displayed in combobox 
	/// as True and False, with the YesNoTypeConverter they are displayed as Yes/No 
	/// </remarks>
	public class YesNoTypeConverter : BooleanConverter
	{
		// Converter for bool to yes/no string values

		private string[] values = new string[2] { "No", "Yes" };

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The Object to convert.</param>
		/// <param name="destinationType">The Type to convert the value parameter to.</param>
		/// <returns>
		/// An Object that represents the converted value.
		/// </returns>
		/// <exception cref="T:System.ArgumentNullException">The destinationType parameter is null.</exception>
		/// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (value is bool && destinationType == typeof(string))
			{
				// Display text is localized; ConvertFrom accepts both the localized and the raw
				// English words.
				return GlobalLocalizedStrings.Localize(values[((bool)value) ? 1 : 0]);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
		/// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The Object to convert.</param>
		/// <returns>
		/// An Object that represents the converted value.
		/// </returns>
		/// <exception cref="T:System.NotSupportedException">The conversion cannot be performed. </exception>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string s = value as string;
			// A "No" or "Yes", unlocalized or localized, maps directly; any other string goes to
			// the base boolean parsing.
			if (values[0] == s || GlobalLocalizedStrings.Localize(values[0]) == s)
				return false;
			if (values[1] == s || GlobalLocalizedStrings.Localize(values[1]) == s)
				return true;
			return base.ConvertFrom(context, culture, value);
		}
	}
}
