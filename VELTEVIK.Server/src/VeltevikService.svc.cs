/*
 * Answers HTTP GET requests on the root of the web host with a fixed HTML status text.
 */
#region Using

using System;
using System.Data;
using System.Text;
using System.IO;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Web;

using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;

#endregion

namespace VELTEVIK.Server
{
    [ServiceContract]
    public class VeltevikService
    {
        /// <summary>
        /// Returns a simple page stating that the service is running
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebGet(UriTemplate = "")]
        public Stream Default()
        {
            // WebOperationContext.Current is null outside a WCF web request, so the content type
            // is only set when a request context exists.
            if (WebOperationContext.Current != null)
            {
                WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            }

            string retVal = "Service is running";
            // The text is encoded as UTF-8 into a new stream that WCF sends as the response body.
            return new MemoryStream(Encoding.UTF8.GetBytes(retVal));
        }
    }
}
