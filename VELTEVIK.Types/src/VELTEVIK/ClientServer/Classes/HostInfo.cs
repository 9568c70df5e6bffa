using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.Scs.Communication.EndPoints;
using VELTEVIK.Types;
using VELTEVIK.ClientServer.Interfaces;

namespace VELTEVIK.ClientServer.Classes
{
	/// <summary>
	/// Comprises the connection-info/IDs necessary to identify a machine
	/// </summary>
	[Serializable]
	public class HostInfo
	{
		/// <summary>
		/// Serializable snapshot describing a host, used to identify peers in client/server
		/// messaging.
		/// </summary>
		public string HostName { get; set; }
		public List<string> IPAddresses { get; set; }
		public List<string> Aliases { get; set; }
		public int Port { get; set; }

		public HostInfo()
		{
			// Placeholder until a lookup fills in the real host name.
			HostName = "not connected";
			IPAddresses = new List<string>();
			Aliases = new List<string>();
		}

		/// <summary>
		/// Creates a HostInfo instance from the local machine.
		/// </summary>
		/// <returns></returns>
		public static HostInfo FromLocalhost()
		{
			return HostInfo.FromHostnameOrAddress(System.Environment.MachineName);
		}

		/// <summary>
		/// Creates a HostInfo instance from the a hostname string or an ip address.
		/// </summary>
		/// <param name="hostNameOrAddress"></param>
		/// <returns></returns>
		public static HostInfo FromHostnameOrAddress(string hostNameOrAddress)
		{
			HostInfo ret = new HostInfo();

			if (hostNameOrAddress.ToLower().Contains("localhost") || hostNameOrAddress.ToLower().Contains("127.0.0.1"))
			{
				/// Hack!
				/// This hack is needed since the DNS.GetHostEntry() method does not properly handle the
				/// hostname "localhost" and the ip "127.0.0.1". So we need to do it manually...
				return HostInfo.FromLocalhost();
			}

			// Throws on names that cannot be resolved; the socket helpers catch this and fall back
			// to the raw address.
			IPHostEntry ihe = Dns.GetHostEntry(hostNameOrAddress);

			ret.HostName = ihe.HostName;
			foreach (IPAddress ip in ihe.AddressList)
			{
				// Only IPv4 addresses are kept, so an IPv6-only host yields an empty address list.
				if (ip.AddressFamily == AddressFamily.InterNetwork)
					ret.IPAddresses.Add(ip.ToString());
			}

			ret.Aliases = ihe.Aliases.ToList();
			return ret;
		}

		/// <summary>
		/// Creates a HostInfo instance from the RemoteEndpoint vom the given TCPClient-object.
		/// </summary>
		/// <param name="client">SCSharp/TcpClient with valid Endpoint</param>
		/// <returns></returns>
		public static HostInfo FromTcpClient(TcpClient client)
		{
			HostInfo retVal = null;
			IPEndPoint ipep = null;
			try
			{
				// A disposed or disconnected client throws here, giving a placeholder result
				// instead.
				ipep = (IPEndPoint)client.Client.RemoteEndPoint;
			}
			catch
			{ 
				return new HostInfo() { HostName = "not connected." }; 
			}

			try
			{
				// Reverse lookup can fail; then the bare address serves as both name and IP. The
				// port is kept either way.
				retVal = HostInfo.FromHostnameOrAddress(ipep.Address.ToString());
				retVal.Port = ipep.Port;
			}
			catch
			{
				retVal = 
					new HostInfo() 
					{ 
						HostName = ipep.Address.ToString(),
						IPAddresses = new List<string>() { ipep.Address.ToString() },
						Port = ipep.Port
					};
			}
			return retVal;
		}

		/// <summary>
		/// Creates a HostInfo instance from the given remote endpoint.
		/// </summary>
		/// <param name="socket">SCSharp/TcpClient with valid Endpoint</param>
		/// <returns></returns>
		public static HostInfo FromSocket(Socket socket)
		{
			HostInfo retVal = null;
			IPEndPoint ipep = null;

			try
			{
				// As in FromTcpClient, a closed socket yields a placeholder result.
				ipep = (IPEndPoint)socket.RemoteEndPoint;
			}
			catch
			{
				return new HostInfo() { HostName = "not connected." };				
			}

			try
			{
				retVal = HostInfo.FromHostnameOrAddress(ipep.Address.ToString());
				retVal.Port = ipep.Port;
			}
			catch
			{
				retVal =
					new HostInfo()
					{
						HostName = ipep.Address.ToString(),
						IPAddresses = new List<string>() { ipep.Address.ToString() },
						Port = ipep.Port
					};
			}

			return retVal;
		}

		/// <summary>
		/// Creates a HostInfo instance from the given Scs endpoint.
		/// </summary>
		/// <param name="endpoint">Scs endpoint</param>
		/// <returns></returns>
		public static HostInfo FromScsEndpoint(ScsEndPoint endpoint)
		{
			// Only TCP endpoints are supported, matched by exact type so subclasses are rejected.
			// The returned port stays 0.
			if (endpoint.GetType() == typeof(ScsTcpEndPoint))
				return HostInfo.FromHostnameOrAddress(((ScsTcpEndPoint)endpoint).IpAddress);
			else
				throw new Exception(string.Format("Cannot get Hostinfo from endpoints of type '{0}'", endpoint.GetType()));
		}

		/// <summary>
		/// Gets the ID string. (Minimal possible info to identify a host; usually hostname:port or ip:port.)
		/// </summary>
		/// <value>The ID string.</value>
		/// <exception cref="System.Exception">Hostinfo could not be created</exception>
		public string IDString
		{
			get
			{
				string retVal = "";
				if (IPAddresses.Count > 0)
					retVal += IPAddresses[0];
				else if (!string.IsNullOrEmpty(this.HostName))
					retVal += HostName;

				if (!string.IsNullOrEmpty(retVal))
					retVal += ":" + Port;
				else
					throw new Exception("Hostinfo could not be created.");

				return retVal;
			}
		}

		/// <summary>
		/// Gets the display string. (Primary host ID, meant for displaying something.)
		/// </summary>
		/// <value>The display string.</value>
		/// <exception cref="System.Exception">Hostinfo could not be created</exception>
		public string DisplayString
		{
			get
			{
				// The host name is preferred for display, the reverse of IDString.
				if (!string.IsNullOrEmpty(HostName))
					return HostName;
				else if (IPAddresses.Count > 0)
					return IPAddresses[0];
				else
					throw new Exception("Hostinfo could not be created.");
			}
		}

		/// <summary>
		/// Gets the hostname or ip address.
		/// </summary>
		/// <value>The hostname or ip address.</value>
		/// <exception cref="System.Exception">Thrown when an HostInfo instance could not created.</exception>
		public string HostNameOrIpAddress
		{
			get
			{
				if (IPAddresses.Count > 0)
					return IPAddresses[0];
				else if (!string.IsNullOrEmpty(HostName))
					return HostName;
				else
					throw new Exception("Hostinfo could not be created.");
			}
		}

		/// <summary>
		/// Gets the computername and IP address as string.
		/// </summary>
		/// <value>The computername and IP address as string.</value>
		/// <exception cref="System.Exception">No IP address found</exception>
		public string HostNameAndIpAddress
		{
			get
			{
				// The port appears only when there is no IP address, as in "srv1:10048".
				if (!string.IsNullOrEmpty(HostName) && !string.IsNullOrEmpty(PrimaryIpAddress))
					return HostName + " (" + PrimaryIpAddress + ")";
				else if (!string.IsNullOrEmpty(HostName))
					return HostName + ":" + Port;
				else if (!string.IsNullOrEmpty(PrimaryIpAddress))
					return PrimaryIpAddress;
				else
					throw new Exception("Hostinfo could not be created.");
			}
		}

		public string PrimaryIpAddress
		{
			get
			{
				// Returns an empty string instead of throwing, unlike the other accessors.
				if (IPAddresses.Count > 0)
					return IPAddresses[0];
				else
					return "";
			}
		}
	}
}
