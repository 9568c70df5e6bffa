/*
 * Holds an ID and display name for one list entry; ToString returns the name for display.
 */
using System;

namespace VELTEVIK.Types.PropertyGridEditors
{
	[Serializable]
	public class DataServiceChoice
	{
		public int ID { get; set; }
		public string Name { get; set; }

		public DataServiceChoice()
		{
		}

		public DataServiceChoice(int id, string name)
		{
			ID = id;
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
