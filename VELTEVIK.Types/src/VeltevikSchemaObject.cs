/*
 * Describes a data object in a schema: its name, its column and ID-column lists, the column
 * holding the update date, its object groups, flags for the write operations it supports, and a
 * list of named params. Columns are reached by position, where an out-of-range index gives null on
 * read and does nothing on write, or by name ignoring case, where the setter replaces a match or
 * appends. Copy makes a deep copy through an XML round trip. SetParam and RemoveParam match param
 * names ignoring case, but GetParam matches them exactly. As a result, a param stored as "Foo" is
 * not found by GetParam("foo"). Each DefaultParamNames overload forwards the enum member's name to
 * the string overload.
 */
namespace VELTEVIK.Types
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	#endregion

	#region Description Table
	#endregion

	[Serializable]
	public class VeltevikSchemaObject : VELTEVIK.Types.Interfaces.IVeltevikDynamicParamsObject
	{
		///<summary>The normal c'tor with an empty name</summary>
		public VeltevikSchemaObject()
		{
			// The lists start empty rather than null, so Add and Find work at once; all three
			// write flags start false.
			Name = "";
			Columns = new List<VeltevikSchemaColumn>();
			IdColumns = new List<VeltevikSchemaColumn>();
			ObjectGroups = new List<VeltevikSchemaObjectGroup>();
			InsertSupported = false;
			UpdateSupported = false;
			DeleteSupported = false;
		}

		///<summary>The c'tor with the object name</summary>
		public VeltevikSchemaObject(string _Name):this()
		{
			// Chaining to this() creates the lists before the name is set.
			Name = _Name;
		}

		public string Name { get; set; }

		public List<VeltevikSchemaColumn> Columns { get; set; }

		public List<VeltevikSchemaColumn> IdColumns { get; set; }

		public List<VeltevikSchemaColumn> GetAllObjectColumns() { return VeltevikUtils.GetAllObjectColumns(this); }

		public VeltevikSchemaColumn UpdatedDateColumn { get; set; }

		public List<VeltevikSchemaObjectGroup> ObjectGroups { get; set; }

		public bool InsertSupported { get; set; }

		public bool UpdateSupported { get; set; }

		public bool DeleteSupported { get; set; }

		public VeltevikSchemaColumn this[int Index]
		{
			get
			{
				// Bounds are checked instead of letting the list throw. With 3 columns, index 3 or
				// -1 returns null, and a null Columns list also returns null.
				if (this.Columns != null && this.Columns.Count > Index && Index >= 0)
					return this.Columns[Index];

				return null;
			}
			set
			{
				// An out-of-range index is ignored silently; this setter never appends.
				if (this.Columns != null && this.Columns.Count > Index && Index >= 0)
					this.Columns[Index] = value;
			}
		}

		public VeltevikSchemaColumn this[string Name]
		{
			get
			{
				// The comparison lowercases both sides, so "ID" finds "Id". The first match is
				// returned, or null if there is none.
				return Columns.Find(item => (item.Name.ToLower() == Name.ToLower()));
			}
			set
			{
				// Replaces the first case-insensitive match in place; with no match the value is
				// appended.
				int i =  Columns.FindIndex(item => (item.Name.ToLower() == Name.ToLower()));

				if (i > -1)
					Columns[i] = value;
				else
					Columns.Add(value);
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public VeltevikSchemaObject Copy()
		{
			try
			{
				// Serializes to XML and reads the result back, so only what XmlSerializer writes
				// survives the copy; any failure is wrapped with the object's name.
				return VeltevikUtils.DeserializeFromXml<VeltevikSchemaObject>(VeltevikUtils.SerializeIntoXml<VeltevikSchemaObject>(this));
			}
			catch (Exception Ex)
			{
				throw new Exception("Copy Schemaobject: " + this.ToString(), Ex);
			}
		}

		#region IVeltevikDynamicParamsObject member

		private List<VeltevikParam> _Params = new List<VeltevikParam>();

        [Browsable(false)]
		public List<VeltevikParam> Params
		{
			get
			{
                return _Params;
			}
			set
			{
                _Params = value;
			}
		}

		public string GetParam(string Name)
		{
			if (_Params == null)
				return "";

			// The match is exact and case-sensitive. The value is turned into text with
			// ToVeltevikString, and a missing param gives an empty string.
			VeltevikParam P = _Params.Find(item => (item.Name == Name));

			if (P != null)
				return P.Value.ToVeltevikString();
			else
				return "";
		}

		public T GetParam<T>(string Name, T defaultValue = default(T))
		{
			if (_Params == null)
				return defaultValue;

			VeltevikParam P = _Params.Find(item => (item.Name == Name));

			if (P != null && P.Value != null)
			{
				// For a nullable T the stored value is converted to the underlying type.
				Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				// A value already of the target type is cast directly. Otherwise it goes through
				// Convert.ChangeType: a stored "42" read as int gives 42, and for int? it also
				// gives 42. A stored "abc" read as int throws, and the error is wrapped with the
				// value, its type and the requested type.
				if (P.Value.GetType() == targetType)
					return (T)P.Value;

				try
				{
					return (T)Convert.ChangeType(P.Value, targetType);
				}
				catch (Exception Ex)
				{
					throw new Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_GetParam"), P.Value, P.Value.GetType(), typeof(T)), Ex);
				}
			}
			else
				return defaultValue;
		}

		public void SetParam(string Name, string Value)
		{
			if (_Params == null)
				_Params = new List<VeltevikParam>();

			// Case-insensitive lookup updates an existing entry instead of adding a second one
			// that differs only in case.
			VeltevikParam P = _Params.Find(item => (item.Name.ToLower() == Name.ToLower()));

			if (P != null)
				P.Value = Value;
			else
				_Params.Add(new VeltevikParam(Name, Value));
		}

		public void SetParam<T>(string Name, T Value)
		{
			if (_Params == null)
				_Params = new List<VeltevikParam>();

			VeltevikParam P = _Params.Find(item => (item.Name.ToLower() == Name.ToLower()));

			if (P != null)
				P.Value = Value;
			else
				_Params.Add(new VeltevikParam(Name, Value));
		}

		/// <summary>
		/// Conversion falls back in steps. "12" with int stores 12. "abc" with int stores the
		/// default value, 0 unless given. Only if storing the default also fails is the raw string
		/// stored.
		/// </summary>
		public void SetParam<T>(string Name, string Value, T defaultValue = default(T))
		{
			try
			{
				this.SetParam(Name, (T)Convert.ChangeType(Value, typeof(T)));
			}
			catch
			{
				try
				{
					this.SetParam(Name, (object)defaultValue);
				}
				catch
				{
					this.SetParam(Name, (object)Value);
				}
			}
		}

		public void RemoveParam(string Name)
		{
			// With no list there is nothing to remove; a missing name is ignored as well.
			if (this._Params == null) return;

			VeltevikParam P = _Params.Find(item => (item.Name.ToLower() == Name.ToLower()));

			if (P != null) _Params.Remove(P);
		}

		/// <summary>
		/// These overloads pass the enum member's name, so they match entries stored under that
		/// exact name.
		/// </summary>
		public string GetParam(DefaultParamNames ParamName)
		{
			return this.GetParam(ParamName.ToString());
		}

		public T GetParam<T>(DefaultParamNames ParamName, T defaultValue = default(T))
		{
			return this.GetParam<T>(ParamName.ToString(), defaultValue);
		}

		public void SetParam(DefaultParamNames ParamName, string Value)
		{
			SetParam(ParamName.ToString(), Value);
		}

		public void SetParam<T>(DefaultParamNames ParamName, T Value)
		{
			SetParam(ParamName.ToString(), Value);
		}

		public void SetParam<T>(DefaultParamNames ParamName, string Value, T defaultValue = default(T))
		{
			this.SetParam(ParamName.ToString(), Value, defaultValue);
		}

		public void RemoveParam(DefaultParamNames ParamName)
		{
			RemoveParam(ParamName.ToString());
		}
		#endregion

	}
}
