/*
 * Checks a user's login and reports which license options are valid for that user's Mandant.
 * LoginPossible reads the user through the query from GetUserCommand. When a row comes back, it
 * returns one container with the user's details. For every list-typed property of the resource
 * definition, it also attaches a child set giving each option name with the verdict of
 * MdeLicenseValidation. When no row is found, the empty set is returned and no license check runs.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Sagede.Core.Data;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Data.Entities.Main;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Entities.License;
using Sagede.OfficeLine.Engine.License;
using Sagede.Shared.Data;
using Sagede.Shared.Data.Core.DeviceDescriptions;
using Sagede.Shared.Data.Linq;
using Sagede.Shared.SData;
using Sagede.Shared.SData.Schema;
using Sagede.OfficeLine.EngineTypeExt;
using System;
using GarviTra.dev.SData.LicenseValidation;

namespace garvitra.dev.SData.OLSageCRMIntegration.SpecificResourceController
{
    // ReSharper disable once UnusedMember.Global
    public class UserLicenseOptionsController
    {
        /// <summary>
        /// Provides the connection for the user lookup and the license serial number used by every
        /// option check.
        /// </summary>
        private readonly Sagede.OfficeLine.Engine.Mandant _mandant;
        private readonly string _user;
        /// <summary>
        /// Only its properties whose type name contains "--list" matter; each one adds a child set
        /// to the user container.
        /// </summary>
        private readonly ResourceDefinition _resource;

        public UserLicenseOptionsController(
            Sagede.OfficeLine.Engine.Mandant mandant,
            string user,
            ResourceDefinition resource)
        {
            _mandant = mandant;
            _user = user;
            _resource = resource;
        }

        /// <summary>
        /// Login prüfen
        /// </summary>
        /// <returns></returns>
        public DataContainerSet LoginPossible()
        {
            var  result = new DataContainerSet();
            DataContainer container;
            var isUserFound = false;

            // Liste der gültigen Optionen 
            List<string> licenseOptions = new List<string>
            {
                { "GarviTra.MDE.Wareneingang" },
                { "GarviTra.MDE.Kommissionierung" },
                { "GarviTra.MDE.Lager" },
                { "GarviTra.MDE.Inventur" },
                { "GarviTra.MDE.Disposition" },
                { "GarviTra.MDE.BDE" },
                { "GarviTra.web.MDE.Wareneingang" },
                { "GarviTra.web.MDE.Kommissionierung" },
                { "GarviTra.web.MDE.Lager" },
                { "GarviTra.web.MDE.Inventur" }
            };

            try
            {
                // Only the lookup sits in this try, so database errors surface as "Error Check
                // Userlogin" with the caught exception as the inner one.
                using (var reader = GetUserCommand(_user).ExecuteReader(GenericReaderBehaviour.AnsiNullsOff))
                {
                    // Only the first row is read, so the result holds at most one user container.
                    if (reader.Read())
                    {
                        container = new DataContainer();
                        // The key uses the passed user name, e.g. "Mandant:=3;UserName:=clerk;"
                        // for Mandant id 3, while the UserName field below takes the stored value.
                        container.KeyValue += "Mandant:=" + _mandant.Id + ";";
                        container.KeyValue += "UserName:=" + _user + ";";

                        container["Mandant"] = _mandant.Id;

                        container["UserName"] = reader.GetString("UserName");
                        container["Description"] = reader.GetString("Description");
                        container["EMail"] = reader.GetString("EMail");
                        // The query yields 1 only for sysadmin members and 0 otherwise, so this is
                        // true exactly for that 1.
                        container["IsSysAdmin"] = reader.GetInt32("IsSysAdmin") == 1;

                        result.Add(container);
                        isUserFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error Check Userlogin", ex);
            }

            if (isUserFound)
            {
                foreach (var res in result)
                {
                    //Liste Dynamischer ResourceTypen holen 
                    foreach (var propDef in _resource.Properties.Where(p => p.Type.Name.Contains("--list")))
                    {
                        // A fresh set is built per list property, so two such properties mean 20
                        // validation calls for the 10 options.
                        var licenceOptionresource = new DataContainerSet();
                        foreach (var opt in licenseOptions)
                        {
                            container = new DataContainer();
                            container.KeyValue += "Mandant:=" + _mandant.Id + ";";
                            // The option containers are keyed by Mandant and option name, for
                            // example "Mandant:=<id>;OptionName:=GarviTra.MDE.Lager;".
                            container.KeyValue += "OptionName:=" + opt + ";";

                            container["Mandant"] = _mandant.Id;
                            container["OptionName"] = opt;
                            container["IsLicenseOptionValid"] = MdeLicenseValidation(opt);
                            licenceOptionresource.Add(container);
                        }

                        //"Liste Dynamischer ResourceTypen
                        var childName = propDef.Name.Replace("--list", "");
                        // The child name is the property name with every "--list" removed, so
                        // "Options--list" becomes "Options"; since the filter tests the type name,
                        // a property name without it is used unchanged.
                        res.AddChild(childName, licenceOptionresource);
                    }
                }
            }
            return result;

        }

        private IGenericCommand GetUserCommand(string user)
        {
            var cmd = _mandant.MainDevice.GenericConnection.CreateSqlStringCommand();
            cmd.Behaviour = GenericCommandBehaviour.NoIndependent;

            StringBuilder sb = new StringBuilder();

            // Standard-SData Secrecy Attribut gibt es nicht.
            // Grund hier USysSecurityUser zu nehmen anstatt SData-Resource Secrecy Provider

            sb.Append("SELECT UserName, Description, EMail, ");
            // IS_SRVROLEMEMBER gives 1 for members of the sysadmin server role, 0 for others and
            // NULL for a login the server does not know; ISNULL maps that NULL to 0.
            sb.Append("ISNULL(IS_SRVROLEMEMBER('sysadmin', USysSecurityUser.UserName),0) AS IsSysAdmin ");

            sb.Append("FROM USysSecurityUser With(ReadUncommitted) ");
            sb.AppendFormat("where UserName=@USERNAME ");

            cmd.CommandText = sb.ToString();

            cmd.AppendInParameter("USERNAME", typeof(string), user);
            return cmd;
        }

        /// <summary>
        /// Except for the one serial number below, which returns true unchecked, the option name
        /// and the serial number as text go to LicenseValidation.Validation; its verdict is
        /// returned, its message dropped, and a failure rethrown as "Error MDELicenseValidation".
        /// </summary>
        private bool MdeLicenseValidation(string licenseOptionName)
        {
            bool isValidation = false;
            string serialNumber = _mandant.License.SerialNumber.ToString();
            // Fix DemoMode. Seriennummer 100100160 lädt die ganze Zeit Lizenzvorlagen nach
            if (_mandant.License.SerialNumber == 100100160)
            {
                return true; //nach 30 Tagen CheckLizenseValidation nicht schnell genug.
            }

            try
            {
                string message;
                isValidation = LicenseValidation.Validation(licenseOptionName, serialNumber, out message, _mandant);
            }
            catch (Exception ex)
            {
                throw new Exception("Error MDELicenseValidation", ex);
            }
            return isValidation;
        }
    }
}
