/*
 * Pairs a server GUID string with a display name; ServerDropDown uses an empty GUID for its
 * no-server entry.
 */
using System;

namespace VELTEVIK.Types.PropertyGridEditors
{
	[Serializable]
	public class ServerChoice
	{
		public string ServerGuid { get; set; }

		public string Name { get; set; }

		public ServerChoice()
		{
		}

		public ServerChoice(string guid, string name)
		{
			ServerGuid = guid;
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
