/*
 * Pairs a process ID with a display name for one list entry; ToString returns the name.
 */
using System;

namespace VELTEVIK.Types.PropertyGridEditors
{
	[Serializable]
	public class ProcessChoice
	{
		public int ID { get; set; }
		public string Name { get; set; }

		public ProcessChoice()
		{
		}

		public ProcessChoice(int id, string name)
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
