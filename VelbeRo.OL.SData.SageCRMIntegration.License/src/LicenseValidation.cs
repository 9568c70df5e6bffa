/*
 * Checks a solution license against a remote license server through a REST-style WCF call.
 * GetServiceAddress reads the server URI from the Mandant's database. Validation then opens an
 * ILicenseServer channel to that URI, calls validateLicense with the solution and customer IDs,
 * and turns the XML reply into a boolean plus error text. The data contract types mirror the
 * server's XML, so their names and namespace must match what the server sends for the reply to
 * deserialize.
 */
using VelbeRo.OL.SData.SageCRMIntegration.License.Helper;
using Sagede.Core.Logging;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;

namespace VelbeRo.OL.SData.SageCRMIntegration.License
{
    /// <summary>
    /// Each call is a plain HTTP GET that binds the two arguments to the solutionID and customerID
    /// query parameters and reads the reply as XML.
    /// </summary>
    [ServiceContract]
    internal interface ILicenseServer
    {
        [OperationContract]
        [WebGet(UriTemplate = "/License/validateLicense?solutionID={SOLUTIONID}&customerID={CUSTID}", ResponseFormat = WebMessageFormat.Xml)]
        ValidationResult validateLicense(string SolutionID, string custID);
    }

    /// <summary>
    /// The member values are fixed by the server's protocol. Validation treats only valid (-1) as
    /// success, and every other value, including invalid (0), counts as failure.
    /// </summary>
    [DataContract(Name = "ValidateResult", Namespace = "http://schemas.datacontract.org/2004/07/VelbeRo.LicenceServer")]
    internal enum ValidateResult
    {
        [EnumMember]
        invalid = 0,
        [EnumMember]
        valid = -1,
        [EnumMember]
        LicenseFileMissing = 1,
        [EnumMember]
        error = 2
    }

    /// <summary>
    /// This is the reply body: the outcome plus the error descriptions that Validation joins into
    /// its message.
    /// </summary>
    [DataContract(Name = "ValidationResult", Namespace = "http://schemas.datacontract.org/2004/07/VelbeRo.LicenceServer")]
    internal class ValidationResult
    {
        [DataMember(Name = "errors")]
        public Errors errors
        {
            get;
            set;
        }

        [DataMember(Name = "validateResult")]
        internal ValidateResult validateResult
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Maps a repeated Error element list, and deriving from List lets Validation enumerate it
    /// directly.
    /// </summary>
    [CollectionDataContract(Name = "Errors", Namespace = "http://schemas.datacontract.org/2004/07/VelbeRo.LicenceServer", ItemName = "Error")]
    internal class Errors: System.Collections.Generic.List<Error>
    {

    }

    [DataContract(Name = "Error", Namespace = "http://schemas.datacontract.org/2004/07/VelbeRo.LicenceServer")]
    internal class Error
    {
        [DataMember(Name = "Description")]
        public string Description
        {
            get;
            set;
        }
    }

    public static class LicenseValidation
    {
        /// <summary>
        /// Reads the server URI from the first SolutionServer row of GarviTraSysProperties; returns an
        /// empty string when no row or value exists, and wraps any failure.
        /// </summary>
        public static string GetServiceAddress(Mandant mandant)
        {
            try
            {
                string serverUrl = null;
                StringBuilder stbSql = new StringBuilder();

                stbSql.Append("Select Top(1) * from GarviTraSysProperties Where PropertyName='SolutionServer'");

                // The connection is reached through the Mandant's main device cast to
                // GenericDevice, and any failure here lands in the catch below.
                using (IGenericReader dr = (mandant.MainDevice as GenericDevice).GenericConnection.ExecuteReader(stbSql.ToString(), GenericReaderBehaviour.CheckEmpty, true))
                {
                    if (dr.Read())
                    {
                        serverUrl = dr.IsDBNull("Value") ? String.Empty : dr.GetString("Value");
                    }

                    dr.Close();
                }

                if (string.IsNullOrEmpty(serverUrl))
                {
                    Tracelog.Logger.LogError("Es wurde keine URI für den SolutionServer gefunden!");
                    return string.Empty;
                }

                Tracelog.Logger.LogInformation("Ermittelte URI für den Solution Server: " + serverUrl);

                return serverUrl;

            }
            catch (Exception exp)
            {
                Tracelog.Logger.LogError(exp.Message);
                // Callers receive a generic exception whose message is the method name and whose
                // inner exception carries the cause.
                throw new Exception("GetServiceAddress", exp);
            }
        }

        /// <summary>
        /// Returns true only when the server reports valid, and errorMessage is then empty.
        /// Otherwise errorMessage holds the server's error descriptions. A missing address or a
        /// failure outside the channel block is rethrown.
        /// </summary>
        public static bool Validation(string solutionID, string customerID, out string errorMessage, Mandant _mandant)
        {
            string strHostAdress;
            string validationError = null;
            ILicenseServer controler;
            WebHttpBinding wHttpBind = new WebHttpBinding();
            bool isValid = false;
            errorMessage = string.Empty;

            try
            {
                Tracelog.Logger.LogInformation("Holen der Solution Server Adresse...");

                //Server Adresseholen
                strHostAdress = GetServiceAddress(_mandant);
                if (string.IsNullOrEmpty(strHostAdress))
                    throw new Exception("Die Serveradresse konnte nicht ermittelt werden");
                
                Tracelog.Logger.LogInformation("Versuche eine Verbindung mit dem Server herzustellen...");

                if (strHostAdress.ToLower().StartsWith("https", StringComparison.Ordinal))
                {
                    // This sets a process-wide callback, so every later ServicePointManager HTTPS
                    // connection accepts a certificate only when no SSL policy error was found.
                    ServicePointManager.ServerCertificateValidationCallback =
                        (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;


                    wHttpBind = new WebHttpBinding()
                    {
                        Name = "GarviTra",
                        Security = new WebHttpSecurity
                        {
                            Mode = WebHttpSecurityMode.Transport,
                            Transport = new HttpTransportSecurity
                            {
                                ClientCredentialType = HttpClientCredentialType.None
                            }
                        }
                    };
                }

                using (ChannelFactory<ILicenseServer> chnlFac = new ChannelFactory<ILicenseServer>(wHttpBind,
                        new EndpointAddress(new Uri(strHostAdress))))
                {
                    try
                    {
                        // WebHttpBehavior applies the WebGet template to build the request URL,
                        // and it must be added before CreateChannel.
                        chnlFac.Endpoint.Behaviors.Add(new WebHttpBehavior());

                        controler = chnlFac.CreateChannel();

                        //Lizenz überprüfen

                        ValidationResult res = null;
                        Tracelog.Logger.LogInformation("Versuche die Lizenz zu validieren für SolutionID: " + solutionID + " und Kundennummer: " + customerID);

                        // The scope makes the channel's operation context current while the call
                        // runs.
                        using (new OperationContextScope((System.ServiceModel.IContextChannel)controler))
                        {
                            res = controler.validateLicense(solutionID, customerID);
                        }

                        //Verbindung zum Licenceserver schließen!
                        Tracelog.Logger.LogInformation("Serververbindung wird wieder geschlossen...");

                        // The factory is closed as soon as the reply arrives, and the finally
                        // block closes it again on every path.
                        chnlFac.Close();

                        if (res.validateResult == ValidateResult.valid)
                        {
                            Tracelog.Logger.LogInformation("Lizenz wurde erfolgreich validiert...");
                            errorMessage = string.Empty;
                            isValid = true;
                        }
                        else
                        {
                            Tracelog.Logger.LogWarning("Lizenz wurde nicht erfolgreich validiert...");


                            // Each description gets a leading newline, so errors A and B give
                            // "\nA\nB". Appending onto the initial null starts from an empty
                            // string, so with no errors errorMessage ends up null.
                            foreach (Error err in res.errors)
                            {
                                validationError += "\n" + err.Description;
                            }

                            Tracelog.Logger.LogWarning(validationError);

                            errorMessage = validationError;
                        }
                    }
                    catch (Exception innerExp)
                    {
                        // Failures while creating the channel, calling the server or reading the
                        // reply are only logged here, so Validation returns false.
                        Tracelog.Logger.LogError(innerExp.Message);
                        validationError = innerExp.Message;
                    }
                    finally
                    {
                        chnlFac.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                // Reached for a missing address, an invalid URI or a failure outside the inner
                // try; the exception is logged and passed on to the caller.
                Tracelog.Logger.LogError(exp.Message);
                throw exp;
            }

            return isValid;
        }
    }
}
