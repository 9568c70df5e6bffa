using System.IO;

namespace VELTEVIK.Server.Properties
{
    /// <summary>
    /// The database script, embedded from CreateDatabase.sql beside this file. It creates only the tables that are
    /// missing, so it also serves as the update script.
    /// </summary>
    internal class Resources
    {
        internal static string CreateDatabase { get { return GetString("CreateDatabase"); } }

        internal static string UpdateDatabase { get { return CreateDatabase; } }

        private static string GetString(string name)
        {
            using (StreamReader reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("VELTEVIK.Server.Properties." + name + ".sql")))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
