/*
 * Builds the login answer for one user of one Mandant. LoginPossible looks the user up in
 * USysSecurityUser through the parameterized query from GetUserCommand and, if a row comes back,
 * returns a one-element set describing that user. For each resource property whose type name
 * contains "--list", it then attaches a child set with one container per hard-coded license
 * option, each carrying the result of MDELicenseValidation. With no matching row the set comes
 * back empty and no license check runs. Database and license errors are rethrown wrapped in a new
 * Exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Sagede.OfficeLine.Engine;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.Shared.SData.Schema;
using VelbeRo.OL.SData.SageCRMBasisBelegService.License;

namespace VelbeRo.OL.SData.SageCRMBasisBelegService.SpecificResourceController
{
	public class UserLicenseOptionsController
	{
		 #region Constructor
        /// <summary>
        /// Stores the Mandant, user name and resource definition used by every later call; none of
        /// them is checked for null here.
        /// </summary>
        public UserLicenseOptionsController(Sagede.OfficeLine.Engine.Mandant mandant, string user, ResourceDefinition resource )
		{
            _mandant = mandant;
            _user = user;
            _resource = resource;
		}
		#endregion

        #region Properties
        private Sagede.OfficeLine.Engine.Mandant _mandant = null;
        private string _user = "";
        private ResourceDefinition _resource = null;
        #endregion

        #region Public Methods
	    public DataContainerSet LoginPossible()
        {
            DataContainerSet result = new DataContainerSet();
            DataContainer dataContainer;
            bool isUserValid = false;

            // Every "--list" property receives a child set built from these same ten names, so the
            // validator runs ten times for each such property.
            List<string> licenseOptions = new System.Collections.Generic.List <string> {
                "GarviTra.MDE.Wareneingang",
                "GarviTra.MDE.Kommissionierung",
                "GarviTra.MDE.Lager",
                "GarviTra.MDE.Inventur",
                "GarviTra.MDE.Disposition",
                "GarviTra.MDE.BDE",
                "GarviTra.web.MDE.Wareneingang",
                "GarviTra.web.MDE.Kommissionierung",
                "GarviTra.web.MDE.Lager",
                "GarviTra.web.MDE.Inventur"
            };
            try
            {
                // Check Userlogin
                // Reading one value is enough
                using (IGenericReader dataReader = GetUserCommand(_user).ExecuteReader(GenericReaderBehaviour.SequentialAccess))
                {
                    // Only the first row is read, matching the SingleRow behaviour set in
                    // GetUserCommand; if the user is unknown, isUserValid stays false.
                    if(dataReader.Read())
                    {
                        dataContainer = new DataContainer();
                        // The composite key joins both parts, e.g. Mandant Id 3 and user "u1" give
                        // "Mandant:=3;UserName:=u1;". The key uses the passed-in name, while the
                        // UserName field below uses the database value.
                        dataContainer.KeyValue += "Mandant:="+ _mandant.Id.ToString()+";";
                        dataContainer.KeyValue += "UserName:=" + _user + ";";

                        dataContainer["Mandant"] = _mandant.Id;
                        dataContainer["UserName"] = dataReader.GetString("UserName");
                        dataContainer["Description"] = dataReader.GetString("Description");
                        dataContainer["EMail"] = dataReader.GetString("EMail");
                        // The query yields 1 for sysadmin role members and 0 otherwise (NULL is
                        // mapped to 0), so this becomes a bool.
                        dataContainer["IsSysAdmin"] = dataReader.GetInt32("IsSysAdmin")== 1;
                       
                        result.Add(dataContainer);
                        isUserValid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening or reading is wrapped, with the original kept as the
                // inner exception.
                throw new Exception("Error Check Userlogin", ex);
            }

            if (isUserValid)
            {
                foreach (DataContainer dataContainerUser in result)
                {

                    // Selects the properties that receive license option children.
                    IEnumerable<PropertyDefinition> optionsToCheck = _resource.Properties.Where(p => p.Type.Name.Contains("--list"));
                    
                    if (optionsToCheck != null)
                    {
                        foreach (PropertyDefinition option in optionsToCheck)
                        {
                            DataContainerSet LicenseOptionValidity = new DataContainerSet();

                            foreach (string licenseOption in licenseOptions)
                            {
                                dataContainer = new DataContainer();
                                dataContainer.KeyValue += "Mandant:=" + _mandant.Id.ToString() + ";";
                                dataContainer.KeyValue += "OptionName:=" + licenseOption + ";";
  
                                dataContainer["Mandant"] = _mandant.Id;
                                dataContainer["OptionName"] = licenseOption;
                                dataContainer["IsLicenseOptionValid"] = MDELicenseValidation(licenseOption);

                                LicenseOptionValidity.Add(dataContainer);
                                
                            }
                            // The child name is the property name without the marker, e.g.
                            // "Options--list" becomes "Options".
                            string sOption = option.Name.Replace("--list", "");
                            dataContainerUser.AddChild(sOption, LicenseOptionValidity);
                        }
                    }

                

                }
            }
            return result;
        }
        #endregion

        #region Private Methods
        private IGenericCommand GetUserCommand(string user)
        {
            IGenericCommand command = _mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
            // Tells the connection that at most one row is expected.
            command.Behaviour = GenericCommandBehaviour.SingleRow;

            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT UserName, Description, EMail, ");
            // IS_SRVROLEMEMBER checks the SQL Server sysadmin role for the login named UserName.
            sbSql.Append("ISNULL(IS_SRVROLEMEMBER('sysadmin', USysSecurityUser.UserName),0) AS IsSysAdmin ");
            sbSql.Append("FROM USysSecurityUser With(ReadUncommitted) ");
            sbSql.AppendFormat("where UserName=@USERNAME ");

            command.CommandText = sbSql.ToString();
            command.AppendInParameter("USERNAME", typeof(string), user);
            return command;
        }

        private bool MDELicenseValidation(string LicenseOptionName)
        {
           
            bool isValid = false;
            string mainDeviceUniqueDevice = _mandant.License.SerialNumber.ToString();

            // For this serial number every option counts as valid and LicenseValidation is not
            // called.
            if ( _mandant.License.SerialNumber == 100100160)
            {
                return true;
            }
            try 
            {
                string validationMessage;
                // The validation message is received but not used; only the boolean result is
                // returned.
                isValid = LicenseValidation.Validation(LicenseOptionName, mainDeviceUniqueDevice, out validationMessage, _mandant);                
            }
            catch (Exception ex)
            {
                throw new Exception("Error MDELicenseValidation", ex);
            }
            return isValid;
        }

        #endregion
    }


}
