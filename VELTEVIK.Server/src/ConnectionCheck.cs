/*
 * A web client whose requests time out after five seconds.
 */
using System.Net;

namespace VELTEVIK.Server
{
    public class ConnectionCheck : WebClient
    {
        protected override WebRequest GetWebRequest(System.Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            // Milliseconds: 5000 is five seconds.
            w.Timeout = 5000;
            return w;
        }
    }
}
