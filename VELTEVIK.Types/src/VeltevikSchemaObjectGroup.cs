namespace VELTEVIK.Types
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	#endregion

	#region Description Table
	#endregion

	/// <summary>
	/// Named group within a schema object, with the link types that belong to it.
	/// </summary>
	[Serializable]
	public class VeltevikSchemaObjectGroup
	{
		///<summary>The normal c'tor with an empty name</summary>
		public VeltevikSchemaObjectGroup()
		{
			Name = "";
			// LinkTypes starts empty so that callers can add to it without a null check.
			LinkTypes = new List<string>();
		}

		///<summary>The c'tor with the group name</summary>
		public VeltevikSchemaObjectGroup(string _Name):this()
		{
			Name = _Name;
		}

		///<summary>The c'tor with the group name and an object</summary>
		public VeltevikSchemaObjectGroup(string _Name, VeltevikSchemaObject _Object)
			: this(_Name)
		{
			SchemaObject = _Object;
		}

		public string Name { get; set; }
		public VeltevikSchemaObject SchemaObject { get; set; }
		public List<string> LinkTypes { get; set; }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Deep copy through the XML of this class; any error is wrapped with the group name.
		/// </summary>
		public VeltevikSchemaObjectGroup Copy()
		{
			try
			{
				return VeltevikUtils.DeserializeFromXml<VeltevikSchemaObjectGroup>(VeltevikUtils.SerializeIntoXml<VeltevikSchemaObjectGroup>(this));
			}
			catch (Exception Ex)
			{
				throw new Exception("Copy Schema-Objectgroup: " + this.ToString(), Ex);
			}
		}
	}
}
