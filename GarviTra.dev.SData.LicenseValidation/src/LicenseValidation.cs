/*
 * Checks a license against a remote server and reports whether it is valid. Validation first calls
 * GetServiceAddress to read the server URI from a system table through the given Mandant, then
 * issues a WCF REST GET carrying the solution and customer IDs. It deserializes the XML reply into
 * the data contracts declared here: a result enum plus a list of error descriptions. It returns
 * true only when the reply is valid; otherwise errorMessage receives the joined descriptions or an
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Core.Logging;
using GarviTra.dev.SData.LicenseValidation.Helper;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace GarviTra.dev.SData.LicenseValidation
{
    /// <summary>
    /// Lizenz Validierung entsprechend der Servicedefinition (swagger)
    /// </summary>
    [ServiceContract]
    interface ILicenseServer
    {
        /// <summary>
        /// WCF matches template variables to parameter names without regard to case. For solution
        /// "S1" and customer "C7" the GET goes to the endpoint plus
        /// "/License/validateLicense?solutionID=S1&amp;customerID=C7".
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Xml, UriTemplate = "/License/validateLicense?solutionID={SOLUTIONID}&customerID={CUSTID}")]
        [OperationContract]
        ValidationResult validateLicense(String SolutionID, String custID);
    }

    /// <summary>
    /// Name and Namespace must agree with the XML the server returns, or its elements will not be
    /// matched to these members.
    /// </summary>
    [DataContract(Name = "ValidationResult", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer")]
    class ValidationResult
    {
        [DataMember(Name = "errors")]
        public Errors errors { get; set; }

        /// <summary>
        /// DataMember serializes members regardless of visibility, so this internal property is
        /// still filled from the reply.
        /// </summary>
        [DataMember(Name = "validateResult")]
        internal ValidateResult validateResult { get; set; }
    }

    /// <summary>
    /// Expects an Errors element containing one Error element per entry.
    /// </summary>
    [CollectionDataContract(ItemName = "Error", Name = "Errors", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer")]
    class Errors : List<Error>
    {

    }


    /// <summary>
    /// If the reply has no validateResult element, the property keeps the enum default 0, which is
    /// invalid.
    /// </summary>
    [DataContract(Name = "ValidateResult", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer")]
    internal enum ValidateResult : int
    {
        [EnumMember] invalid = 0,
        /// <summary>
        /// Validation treats only this member as success; LicenseFileMissing, error and invalid all
        /// take the failure path.
        /// </summary>
        [EnumMember] valid = -1,
        [EnumMember] LicenseFileMissing = 1,
        [EnumMember] error = 2
    }

    [DataContract(Name = "Error", Namespace = "http://schemas.datacontract.org/2004/07/GarviTra.LicenceServer")]
    class Error
    {
        [DataMember(Name = "Description")]
        public string Description { get; set; }
    }

    public static class LicenseValidation
    {
        /// <summary>
        /// Lizenzvalidierung am Zielsystem
        /// </summary>
        /// <param name="solutionID">SolutionID des Partners</param><param name="customerID">KundenID \ mehr Katalog dessen die validiert werden soll</param><param name="errorMessage">Fehlermeldung im Fehlerfall</param>
        public static bool Validation(string solutionID, string customerID, out string errorMessage, Mandant _mandant)
        {
            // Starts as null, and concatenating null yields the empty string, so descriptions "A"
            // and "B" become "\nA\nB".
            var errorDescription = default(string);
            

            // This unsecured binding is used for any address whose scheme is not https.
            WebHttpBinding binding = new WebHttpBinding();

            ChannelFactory<ILicenseServer> channelFactory = default(ChannelFactory<ILicenseServer>);

            bool IsValidated = false;

            // The out parameter is assigned up front so every return path leaves it set.
            errorMessage = string.Empty;

            try
            {
                Tracelog.Logger.LogInformation(string.Format("Holen der Solution Server Adresse..."));

                string endPoint = GetServiceAddress(_mandant);

                // This throw is caught by the outer catch, logged and rethrown, so a missing
                // address surfaces as an exception rather than as false.
                if (string.IsNullOrEmpty(endPoint))
                {
                    throw new Exception("Die Serveradresse konnte nicht ermittelt werden");
                }

                Tracelog.Logger.LogInformation(string.Format("Versuche eine Verbindung mit dem Server herzustellen..."));

               

                // The scheme check ignores case; https endpoints get transport security with no
                // client credential.
                if (endPoint.ToLower().StartsWith("https"))
                {
                    binding = new WebHttpBinding();
                    binding.Name = "GarviTra";
                    binding.Security.Mode = WebHttpSecurityMode.Transport;
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                }



                using (channelFactory = new ChannelFactory<ILicenseServer>(binding, new EndpointAddress(new Uri(endPoint))))
                {
                    try
                    {
                        // WebHttpBehavior is what makes the WebGet and UriTemplate attributes
                        // drive the request.
                        channelFactory.Endpoint.Behaviors.Add(new WebHttpBehavior());
                        var channel = channelFactory.CreateChannel();
                        ValidationResult validationResult = null;

                        Tracelog.Logger.LogInformation("Versuche die Lizenz zu validieren für SolutionID: " + solutionID + " und Kundennummer: " + customerID);
                        // Makes the channel's operation context current for the duration of the
                        // call.
                        using (new OperationContextScope((IContextChannel)channel))
                        {
                            validationResult = channel.validateLicense(solutionID, customerID);
                        }

                        Tracelog.Logger.LogInformation(string.Format("Serververbindung wird wieder geschlossen..."));
                        channelFactory.Close();

                        if (validationResult.validateResult == ValidateResult.valid)
                        {
                            Tracelog.Logger.LogInformation(string.Format("Lizenz wurde erfolgreich validiert..."));
                            errorMessage = string.Empty;
                            IsValidated = true;
                        }
                        else
                        {
                            Tracelog.Logger.LogWarning(string.Format("Lizenz wurde nicht erfolgreich validiert..."));
                            // This is reached only for a non-valid result, so the server's error
                            // list is expected here.
                            foreach (Error error in validationResult.errors)
                            {
                                errorDescription = errorDescription + "\n" + error.Description; 
                            }

                            Tracelog.Logger.LogWarning(errorDescription);
                            errorMessage = errorDescription;
                        }
                   }
                    catch (Exception ex)
                    {
                        // Failures during the call or while reading the reply are not rethrown;
                        // they become errorMessage and the method returns false.
                        Tracelog.Logger.LogError(ex.Message);
                        errorDescription = ex.Message;
                        errorMessage = errorDescription;
                    }
                    finally
                    {
                        channelFactory.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner block, such as the address lookup or creating the
                // factory, are logged and propagated to the caller.
                Tracelog.Logger.LogError(ex.Message);
                throw ex;
            }

            return IsValidated;
        }

        
        /// <summary>
        /// Returns the Value of the SolutionServer row in GarviTraSysProperties, or an empty string
        /// when the row is missing or Value is NULL or empty.
        /// </summary>
        public static string GetServiceAddress(Mandant mandant)
        {
            try
            {

                string uri = null;
                StringBuilder str = new StringBuilder();
                // Top(1) restricts the result to a single row even if several rows carry this
                // property name.
                str.Append("Select Top(1) * from GarviTraSysProperties Where PropertyName='SolutionServer'");


                using (IGenericReader reader1 = (IGenericReader)((GenericDevice)mandant.MainDevice).GenericConnection.ExecuteReader(str.ToString(), (GenericReaderBehaviour)(0 | 16), true))
                {
                    // With no row, uri stays null; a NULL Value gives the empty string, and both
                    // lead to the empty return below.
                    if (reader1.Read())
                        uri = reader1.IsDBNull("Value") ? string.Empty : reader1.GetString("Value");
                    reader1.Close();
                }

                // Servicelink wurde nicht in der Systemtabelle hinterlegt!
                if (string.IsNullOrEmpty(uri))
                {
                    Tracelog.Logger.LogError("Es wurde keine URI für den SolutionServer gefunden!");
                    return string.Empty;
                }
                else
                {
                    Tracelog.Logger.LogInformation("Ermittelte URI für den Solution Server: " + uri);
                    return uri;
                }

            }
            catch (Exception ex)
            {
                Tracelog.Logger.LogError(ex.Message);
                // Wraps the failure with the method name as the message and the original exception
                // as the inner exception.
                throw new Exception("GetServiceAddress", ex);
            }
        }
    }
}
