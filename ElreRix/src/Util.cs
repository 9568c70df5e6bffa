/*
 * Static helpers shared by the pages: the service client they all connect through, XML for the
 * column schemas kept in session, and small text conversions for HTML and URLs. GetServiceClient
 * returns a client that is not yet connected; callers connect, use ServiceProxy and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Hik.Communication.ScsServices.Client;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;

using VELTEVIK.Types;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.ClientServer.Classes;

using ElreRix.Kendo;



namespace ElreRix
{
    public static class Util
    {
        public static string GetXmlFieldList(List<SchemaColumn> Columns)
        {
            return VeltevikUtils.SerializeIntoXml<List<SchemaColumn>>(Columns);
        }

        /// <summary>
        /// Lists the exception and each inner exception on its own line, with inner ones indented,
        /// then turns line breaks, including those inside messages, into &lt;br/&gt;.
        /// </summary>
        public static string FormatException(Exception err)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(err.GetType() + ": " + err.Message);
            err = err.InnerException;
            while (err != null)
            {
                sb.AppendLine("     Inner Exception: " + err.GetType() + ": " + err.Message);
                err = err.InnerException;
            }

            sb.Replace("\n\r", "<br/>");
            sb.Replace("\n", "<br/>");
            return sb.ToString();
        }


        public const string SqlDateTimeFormat = "yyyyMMdd HH:mm:ss";
        public const string SqlDateFormat = "yyyyMMdd";

        #region URL Encoding/Decoding
        /// <summary>
        /// Escapes only &amp; and ? so a previous URL travels as one query value, e.g.
        /// Page.aspx?a=1&amp;b=2 becomes Page.aspx%3Fa=1%26b=2; DecodePrevUrl reverses it, and both
        /// treat null as empty.
        /// </summary>
        public static string EncodePrevUrl(string prevUrl)
        {
            // maybe the character encoding, but this causes lots of other problems
            // so do it manually:
            return (prevUrl ?? "").Replace("&", "%26").Replace("?", "%3F");
        }

        public static string DecodePrevUrl(string prevUrl)
        {
            return (prevUrl ?? "").Replace("%26", "&").Replace("%3F", "?");
        }
        #endregion URL Encoding/Decoding

        #region NL2BR
        /// <summary>
        /// Only Windows line breaks are replaced; a lone \n stays.
        /// </summary>
        public static string NL2BR(string Input)
        {
            if (!string.IsNullOrEmpty(Input))
            {
                return Input.Replace("\r\n", "<br />");
            }
            else
            {
                return "";
            }
        }
        #endregion NL2BR

        #region RemoveFormElements
        public static string RemoveFormElements(string value)
        {
            // Removes input tags made only of letters, spaces, underscores, = and double quotes; a
            // tag with digits or a slash, such as value="1" or />, stays.
            return Regex.Replace(value, "<input[ _a-zA-Z=\"]*>", "");
        }
        #endregion RemoveFormElements
        public static string ReplaceSpecials(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }

            return input.Replace("ä", "&auml;")
                        .Replace("ö", "&ouml;")
                        .Replace("ü", "&uuml;")
                        .Replace("Ä", "&Auml;")
                        .Replace("Ö", "&Ouml;")
                        .Replace("Ü", "&Uuml;")
                        .Replace("ß", "&szlig;")
                        .Replace("É", "&Eacute;")
                        .Replace("é", "&eacute;");
        }

        public static string GetFileUrl(string BaseUrl,string FilePath)
        {
            // Inserts the encoded file path before each ?, switches Mode=1 to Mode=0 and appends
            // the path as FileName. Get.aspx?Id=3&Mode=1 with a b.pdf gives
            // Get.aspx/a+b.pdf?Id=3&Mode=0&FileName=a+b.pdf.
            return BaseUrl.Replace("?", "/" + HttpUtility.UrlEncode(FilePath) + "?").Replace("&Mode=1", "&Mode=0") + "&FileName=" + HttpUtility.UrlEncode(FilePath);
        }

        /// <summary>
        /// Method that creates a client for interacting with the server.
        /// </summary>
        public static IScsServiceClient<IGarriVio> GetServiceClient()
        {
            string Server = Properties.Settings.Default.ParamServer;
            int Port = Properties.Settings.Default.ParamPort.ToInt();

            // Server and port come from settings; a name that does not resolve throws before any
            // client is built.
            var Host = HostInfo.FromHostnameOrAddress(Server);
            if (Host == null)
            {
                throw new Exception("Der Servername konnte nicht aufgelöst werden.");
            }

            var Endpoint = new ScsTcpEndPoint(Host.PrimaryIpAddress, Port);
            return ScsServiceClientBuilder.CreateClient<IGarriVio>(Endpoint, null);
        }
    }
}
