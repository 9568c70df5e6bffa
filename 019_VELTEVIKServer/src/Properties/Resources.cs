using System.IO;

namespace VELTEVIK.Server.Properties
{
    /// <summary>
    /// The database scripts, embedded from CreateDatabase.sql and UpdateDatabase.sql beside this file.
    /// </summary>
    internal class Resources
    {
        internal static string CreateDatabase { get { return GetString("CreateDatabase"); } }

        internal static string UpdateDatabase { get { return GetString("UpdateDatabase"); } }

        private static string GetString(string name)
        {
            using (StreamReader reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("VELTEVIK.Server.Properties." + name + ".sql")))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
