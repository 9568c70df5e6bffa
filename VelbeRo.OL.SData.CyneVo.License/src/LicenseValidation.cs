/*
 * Checks a customer's license for a solution against a remote license server over HTTP. The server
 * address is read from the first SolutionServer row of GarviTraSysProperties in the client's
 * database. A WCF REST channel then issues one GET request, and the XML reply is bound to the data
 * contracts at the end of the file. Missing configuration or a database error surfaces as an
 * exception, while a failure during the remote call only yields false.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using VelbeRo.OL.SData.CyneVo.License.Helper;
using Sagede.OfficeLine.Engine;
using System.Text;
using Sagede.Core.Logging;
using System.Collections.Generic;
using Sagede.OfficeLine.Data;

namespace VelbeRo.OL.SData.CyneVo.License
{
    public static class LicenseValidation
    {

        /// <summary>
        /// Returns the configured server URI, or an empty string when no row exists or its Value is
        /// NULL or empty.
        /// </summary>
        public static string GetServiceAddress(Mandant mandant)
        {
            try
            {
                string serviceAddress = null;

                StringBuilder queryBuilder = new StringBuilder();
                queryBuilder.Append("Select Top(1) * from GarviTraSysProperties Where PropertyName='SolutionServer'");

                using (IGenericReader reader = ((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(queryBuilder.ToString(), GenericReaderBehaviour.CloseConnectionOnCloseReader, true))
                {
                    if (reader.Read())
                    {
                        // A NULL value becomes empty, so the check below treats it the same as a
                        // missing row.
                        serviceAddress = reader.IsDBNull("Value") ? string.Empty : reader.GetString("Value");
                    }

                    reader.Close();
                }

                if (string.IsNullOrEmpty(serviceAddress))
                {
                    Tracelog.Logger.LogError("Es wurde keine URI für den SolutionServer gefunden!");
                    return string.Empty;
                }

                Tracelog.Logger.LogInformation("Ermittelte URI für den Solution Server: " + serviceAddress);
                return serviceAddress;
            }
            catch (Exception ex)
            {
                Tracelog.Logger.LogError(ex.Message);
                // Callers see the message "GetServiceAddress", with the original error kept as
                // InnerException.
                throw new Exception("GetServiceAddress", ex);
            }
        }


        /// <summary>
        /// Returns true only for a valid result; for other results, errorMessage holds the server's
        /// error descriptions. Exceptions from the call itself are logged and give false with an
        /// empty errorMessage.
        /// </summary>
        public static bool Validation(String solutionId, String customerId, out String errorMessage, Mandant mandant)
        {
            WebHttpBinding binding = new WebHttpBinding();
            bool licenseIsValid = false;
            errorMessage = String.Empty;
            try
            {
                Tracelog.Logger.LogInformation("Holen der Solution Server Adresse...");

                var serviceAddress = GetServiceAddress(mandant);

                // Turning an empty address into an exception means the outer catch rethrows it, so
                // the caller gets an exception rather than false.
                if (string.IsNullOrEmpty(serviceAddress))
                    throw new Exception("Die Serveradresse konnte nicht ermittelt werden");

                Tracelog.Logger.LogInformation("Versuche eine Verbindung mit dem Server herzustellen...");

                if (serviceAddress.ToLower().StartsWith("https"))
                {
                    // Reinitialize the binding.
                    binding = new WebHttpBinding()
                    {
                        Name = "GarviTra",
                        Security =
                        {
                            // Use transport security without client authentication
                            Mode = WebHttpSecurityMode.Transport,
                            Transport =
                            {
                                ClientCredentialType = HttpClientCredentialType.None
                            }
                        }
                    };
                }

                using (ChannelFactory<ILicenseServer> factory = new ChannelFactory<ILicenseServer>(binding, new EndpointAddress(new Uri(serviceAddress))))
                {
                    // WebHttpBehavior applies the WebGet UriTemplate. For example, solution "A"
                    // and customer "7" become GET
                    // {address}/License/validateLicense?solutionID=A&customerID=7.
                    factory.Endpoint.Behaviors.Add(new WebHttpBehavior());
                    ILicenseServer serviceClient = factory.CreateChannel();
                    ValidationResult validationResult = null;
                    try
                    {
                        Tracelog.Logger.LogInformation("Versuche die Lizenz zu validieren für SolutionID: " + solutionId + " und Kundennummer: " + customerId);

                        using (new OperationContextScope((IContextChannel)serviceClient))
                        {
                            validationResult = serviceClient.validateLicense(solutionId, customerId);
                        }

                        Tracelog.Logger.LogInformation("Serververbindung wird wieder geschlossen...");
                        factory.Close();

                        if (validationResult.validateResult == ValidateResult.valid)
                        {
                            Tracelog.Logger.LogInformation("Lizenz wurde erfolgreich validiert...");
                            errorMessage = String.Empty;
                            licenseIsValid = true;
                        }
                        else
                        {
                            Tracelog.Logger.LogWarning("Lizenz wurde nicht erfolgreich validiert...");
                            var msg = new StringBuilder();
                            // Each description is prefixed with a newline, so errors "X" and "Y"
                            // give "\nX\nY".
                            foreach (var error in validationResult.errors)
                            {
                                msg.AppendFormat("\n{0}", error.Description);
                            }
                            Tracelog.Logger.LogWarning(msg.ToString());
                            errorMessage = msg.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged but not rethrown, so licenseIsValid stays false.
                        Tracelog.Logger.LogError(ex.Message);
                    }
                    finally
                    {
                        factory.Close();
                    }

                    return licenseIsValid;
                }
            }
            catch (Exception ex)
            {
                Tracelog.Logger.LogError(ex.Message);
                throw;
            }
        }

    }

    /// <summary>
    /// The contract name and namespace must match the server's XML, or deserialization will not
    /// bind the reply.
    /// </summary>
    [DataContract(Name = "ValidationResult", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer")]
    internal class ValidationResult
    {
        [DataMember(Name = "errors")]
        public Errors errors { get; set; }

        [DataMember(Name = "validateResult")]
        internal ValidateResult validateResult { get; set; }
    }

    /// <summary>
    /// Binds an &lt;Errors&gt; element whose children are &lt;Error&gt; items.
    /// </summary>
    [CollectionDataContract(Name = "Errors", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer", ItemName = "Error")]
    internal class Errors : List<Error>
    {
    }


    /// <summary>
    /// The single GET operation returns XML that is deserialized into ValidationResult.
    /// </summary>
    [ServiceContract()]
    internal interface ILicenseServer
    {
        [OperationContract]
        [WebGet(UriTemplate = "/License/validateLicense?solutionID={SOLUTIONID}&customerID={CUSTID}", ResponseFormat = WebMessageFormat.Xml)]
        ValidationResult validateLicense(string SolutionID, string custID);
    }

    /// <summary>
    /// valid is -1, so the default value 0 of this enum means invalid, not valid.
    /// </summary>
    [DataContract(Name = "ValidateResult", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer")]
    internal enum ValidateResult : int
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
}
