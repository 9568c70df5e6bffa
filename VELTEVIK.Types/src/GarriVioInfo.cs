/*
 * Serializable record of an integer ID, a name that starts as "-" until set, a server GUID string
 * and an update timestamp.
 */
namespace VELTEVIK.Types
{
	using System;

	[Serializable]
	public class GarriVioInfo
	{
		public GarriVioInfo()
		{
			Name = "-";
		}

		public int ID { get; set; }

		public string Name { get; set; }

		public string ServerGuid { get; set; }

		public DateTime UpdatedDate { get; set; }

	}
}
