/*
 * Checks whether a database user exists in the current Mandant and, if so, reports which of a
 * fixed set of MDE license options the Mandant's license enables. LoginPossible reads the user
 * through GetUserCommand and builds one container for that user. It then attaches a child set of
 * option containers, each checked by MDELicenseValidation, under every resource property whose
 * type name marks it as a list. Failures in either step are rethrown wrapped in an exception with
 * a short message.
 */
using Sagede.Core.Data;
using Sagede.Core.Logging;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using Sagede.Shared.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sagede.Shared.SData.Schema;

namespace VelbeRo.OL.SData.SageCRMIntegration.SpecificResourceController
{
    public class UserLicenseOptionsController
    {
        #region Private Felder

        /// <summary>
        /// Der aktuelle Mandant.
        /// </summary>
        private readonly Mandant _mandant;

        /// <summary>
        /// The user name to look up and the resource definition whose list properties receive the
        /// license options; both are set by the constructor.
        /// </summary>
        private string _user;
        private ResourceDefinition _resource;
        #endregion Private Felder

        #region Konstruktor

        public UserLicenseOptionsController(Mandant mandant, string user, ResourceDefinition resource)
        {
            _mandant = mandant;
            _user = user;
            _resource = resource;
        }

        #endregion Konstruktor

        #region Public Methoden

        /// <summary>
        /// Returns an empty set when no user row is found. Otherwise it returns one container keyed
        /// Mandant:=&lt;id&gt;;UserName:=&lt;user&gt;;, for example Mandant:=1;UserName:=ABC; for
        /// Mandant 1 and user ABC. The key uses the user name as passed in, while the UserName
        /// field holds the name stored in the database.
        /// </summary>
        public DataContainerSet LoginPossible()
        {
            DataContainerSet retVal = new DataContainerSet();
            DataContainer dataContainer;
            Boolean isUserValid = false;
            List<string> validMDELicenseOptionsNames = new List<string> { "VelbeRo.MDE.Wareneingang", "VelbeRo.MDE.Kommissionierung", "VelbeRo.MDE.Lager", "VelbeRo.MDE.Inventur", "VelbeRo.MDE.Disposition", "VelbeRo.MDE.BDE", "VelbeRo.web.MDE.Wareneingang", "VelbeRo.web.MDE.Kommissionierung", "VelbeRo.web.MDE.Lager", "VelbeRo.web.MDE.Inventur" };

            try
            {
                using (IGenericReader reader = GetUserCommand(_user).ExecuteReader(GenericReaderBehaviour.SequentialAccess & GenericReaderBehaviour.SingleResult))
                {
                    if (reader.Read())
                    {
                        dataContainer = new DataContainer();

                        dataContainer.KeyValue += "Mandant:=" + _mandant.Id + ";";
                        dataContainer.KeyValue += "UserName:=" + _user + ";";

                        dataContainer["Mandant"] = _mandant.Id;
                        dataContainer["UserName"] = reader.GetString("UserName");
                        dataContainer["Description"] = reader.GetString("Description");
                        dataContainer["EMail"] = reader.GetString("EMail");
                        // The query yields 1 only for members of the SQL Server sysadmin role, and
                        // that is turned into a boolean here.
                        dataContainer["IsSysAdmin"] = reader.GetInt32("IsSysAdmin") == 1;

                        retVal.Add(dataContainer);
                        isUserValid = true;
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Error Check Userlogin", exc);
            }

            // License options are evaluated only after a user row has been found.
            if (isUserValid)
            {
                #region Licenseoption prüfen
                foreach (DataContainer data in retVal)
                {
                    // Every property whose type name contains --list gets the full option set; a
                    // property named Options--list receives it as child Options.
                    var option = _resource.Properties.Where(p => p.Type.Name.Contains("--list"));
                    if (option != null)
                    {
                        foreach (var item in option)
                        {
                            DataContainerSet optionValue = new DataContainerSet();
                            // Each of the ten option names gets its own container keyed by Mandant
                            // and option name, so every list holds ten entries.
                            foreach (var optionName in validMDELicenseOptionsNames)
                            {
                                dataContainer = new DataContainer();

                                dataContainer.KeyValue += "Mandant:=" + _mandant.Id + ";";
                                dataContainer.KeyValue += "OptionName:=" + optionName + ";";

                                dataContainer["Mandant"] = _mandant.Id;
                                dataContainer["OptionName"] = optionName;
                                // Validity is recomputed for every option of every list property,
                                // with nothing cached between them.
                                dataContainer["IsLicenseOptionValid"] = MDELicenseValidation(optionName);

                                optionValue.Add(dataContainer);
                            }

                            var prop = item.Name.Replace("--list", "");
                            data.FillChild(prop, optionValue);
                        }
                    }
                }
                #endregion
            }

            return retVal;
        }

        #endregion Public Methoden

        #region Private Methoden

        private IGenericCommand GetUserCommand(string user)
        {
            IGenericCommand cmd = _mandant.MainDevice.GenericConnection.CreateSqlStringCommand() as IGenericCommand;
            cmd.Behaviour = GenericCommandBehaviour.AllowNullParameters;

            StringBuilder str = new StringBuilder();
            str.Append("SELECT UserName, Description, EMail, ");
            // IS_SRVROLEMEMBER returns NULL when the login is not valid on the server. ISNULL
            // turns that into 0, so the column is always 0 or 1.
            str.Append("ISNULL(IS_SRVROLEMEMBER('sysadmin', USysSecurityUser.UserName),0) AS IsSysAdmin ");
            // ReadUncommitted reads without waiting on locks held by other transactions, so it can
            // see rows that are not yet committed.
            str.Append("FROM USysSecurityUser With(ReadUncommitted) ");
            str.AppendFormat("where UserName=@USERNAME ");

            cmd.CommandText = str.ToString();

            // The user name is bound as a parameter rather than concatenated into the SQL text.
            cmd.AppendInParameter("USERNAME", typeof(string), user);

            return cmd;
        }

        /// <summary>
        /// One fixed serial number is accepted for every option without calling the validator. Any
        /// other license passes the option name, the serial number as a string and the Mandant to
        /// LicenseValidation.Validation, whose boolean becomes the result.
        /// </summary>
        private bool MDELicenseValidation(string LicenseOptionName)
        {
            bool retVal = false;
            string licenseSerialNumber = _mandant.License.SerialNumber.ToString();
            
            if(_mandant.License.SerialNumber == 100100160)
            {
                return true;
            }

            try
            {
                string checkResult;

                retVal = VelbeRo.OL.SData.SageCRMIntegration.License.LicenseValidation.Validation(LicenseOptionName, licenseSerialNumber ,out checkResult, _mandant);
            }
            catch (Exception exc)
            {
                // Validator exceptions are wrapped and rethrown, so LoginPossible fails as a whole
                // instead of reporting a single option as invalid.
                throw new Exception("Error LicenseValidation", exc);
            }

            return retVal;
        }

        #endregion Private Methoden
    }
}
