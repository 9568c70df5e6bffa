/*
 * Carries a sender's type, ID and names as plain serializable data, built from a process, a
 * connection or a host. Each factory fills all four main fields, and ToString formats type name,
 * internal name and ID.
 */
using System;
using VELTEVIK.Types;

namespace VELTEVIK.ClientServer.Classes
{
	[Serializable]
	public class SerializableSenderInfo
	{
		public Type SenderType { get; set; }
		public int ID { get; set; }
		public string InternalName { get; set; }
		public string DisplayName { get; set; }
		public object Tag { get; set; }

		public SerializableSenderInfo(Type senderType)
		{
			SenderType = senderType;
		}

		public SerializableSenderInfo(Type senderType, int id)
			: this(senderType)
		{
			ID = id;
		}

		public SerializableSenderInfo(Type senderType, int id, string internalName, string displayName)
			: this(senderType, id)
		{
			this.InternalName = internalName;
			this.DisplayName = displayName;
		}

		public static SerializableSenderInfo FromProcess(ProcessBase process)
		{
			// Stores the direct base type of the process's runtime type, not the runtime type
			// itself.
			return new SerializableSenderInfo(process.GetType().BaseType, process.ID, process.InternalName, process.Name);
		}

		public static SerializableSenderInfo FromConnection(ConnectionBase connection)
		{
			return new SerializableSenderInfo(connection.GetType().BaseType, connection.ID, connection.InternalName, connection.Name);
		}

		public static SerializableSenderInfo FromHostInfo(HostInfo hostInfo)
		{
			// Hosts are recorded under the IGarriVio interface type with ID 0; the HostInfo itself
			// goes in Tag.
			return new SerializableSenderInfo(typeof(Interfaces.IGarriVio), 0, hostInfo.HostName, hostInfo.DisplayString) { Tag = hostInfo };
		}

		public override string ToString()
		{
			return string.Format("{0} '{1} (ID={2})'", this.SenderType.Name, this.InternalName, this.ID);
		}
	}
}
