using VELTEVIK.Types;
using System;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace VELTEVIK.Common
{
	/// <summary>
	/// Base class for all VELTEVIK web services and their authentifications
	/// </summary>
	public class WebServiceBase
	{
		/// <summary>
		/// Authenticate a VELTEVIK user open for web service
		/// </summary>
		/// <param name="UserName">The name of the user to authorize. This value is set only if the service call contains the correct authorization header and matching login</param>
		public bool AuthenticateUser(out string UserName)
		{
			UserName = null;
            if (WebOperationContext.Current != null)
            {
                string authHeader = WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Authorization];
                if (authHeader != null && authHeader.StartsWith("Basic "))
                {
                    string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authHeader.Substring("Basic ".Length))).Split(new char[] { ':' }, 2);
                    UserName = credentials[0];
                    var endpoint = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                    if (VeltevikDatabaseWrapper.Instance.LogonUser(UserName, credentials[1], endpoint.Address) != null)
                        return true;
                }
            }
			return false;
		}

		/// <summary>
		/// Authenticate the VELTEVIK Administrator user open for web service
		/// </summary>
		public bool AuthenticateAdmin()
		{
			if (WebOperationContext.Current != null)
			{
				string authHeader = WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Authorization];
				if (authHeader != null && authHeader.StartsWith("Basic "))
				{
					string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authHeader.Substring("Basic ".Length))).Split(new char[] { ':' }, 2);
					if (credentials[0].ToLower() == VeltevikGlobalConfig.Instance.AdministratorUser.ToLower()
						&& credentials[1] == VeltevikGlobalConfig.Instance.AdministratorPassword)
						return true;
				}
			}

			return false;
		}
	}
}
