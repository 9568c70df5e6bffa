/*
 * Keeps the administrator's connection plugins and connection list in step with the server.
 * SynchConnectionPlugins clears old temp folders under ConnectionPath, downloads every connection
 * assembly into a new folder, points ConnectionPath there and loads ConnectionTemplates from it.
 * QueryConnections fetches the connection instances and records their count in the licence info.
 * SaveConnection stores one connection, writes its new ID back, and refreshes its schema when that
 * is requested.
 */
using System;
using System.IO;

using VELTEVIK.Types;
using VELTEVIK.Types.Delegates;
using System.Diagnostics;
using VELTEVIK.Common;
using VELTEVIK.Common.Licence;

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm
    {
        private void SynchConnectionPlugins()
        {
            //Cleanup old temp directories
            foreach (string dir in Directory.GetDirectories(VeltevikGlobalConfig.Instance.ConnectionPath))
            {
                // Takes the last path segment and lower-cases it, so "C:\conn\Temp4321" yields
                // "temp4321" and matches; a folder that fails to delete is skipped silently.
                if (dir.Substring(dir.LastIndexOf('\\')).TrimStart('\\').ToLower().StartsWith("temp"))
                {
                    try { Directory.Delete(dir, true); }
                    catch { }
                }
            }

            // The folder name ends with the current process ID, for example temp4321 for process
            // 4321.
            string path = VeltevikGlobalConfig.Instance.ConnectionPath.TrimEnd('\\') + @"\temp" + Process.GetCurrentProcess().Id.ToString();
            DirectoryInfo t = new DirectoryInfo(path);
            t.Create();

            foreach (string remoteFile in Server.ServiceProxy.GET_Connection_Assembly_List())
            {
                FileInfo rfi = new FileInfo(remoteFile);
                // Only the file name of the remote path is kept, so every assembly lands directly
                // in the temp folder.
                string localFile = Path.Combine(t.FullName.TrimEnd('\\') + @"\", rfi.Name);
                DownloadFile(remoteFile, localFile);
                OnLocalMessage(new VeltevikMessageFeedback("Download " + rfi.Name));
            }

            // ConnectionPath now points at the temp folder, so the plugin loader reads the freshly
            // downloaded files.
            VeltevikGlobalConfig.Instance.ConnectionPath = t.FullName.TrimEnd('\\') + "\\";
            ConnectionTemplates = VeltevikPluginLoader<ConnectionBase>.LoadPlugins(VeltevikGlobalConfig.Instance.ConnectionPath);
        }

        private void QueryConnections()
        {
            int Timeout = Server.Timeout;
            // The list call gets a 120000 ms (two-minute) timeout, and the previous value is put
            // back afterwards.
            Server.Timeout = 120000;
            ConnectionInstances = Server.ServiceProxy.GET_Connection_List();
            Server.Timeout = Timeout;
            VeltevikLicenceInfo.Instance.ConnectionsCount = ConnectionInstances.Count;
        }

        private Exception ValidateConnection(ConnectionBase connection)
        {
            return null;
        }

        private int SaveConnection(ConnectionBase connection, VoidDelegate<string> ProgressMessage)
        {
            ProgressMessage(GlobalLocalizedStrings.Localize("MSG_SaveConnection"));
            int Timeout = Server.Timeout;
            // The save and the optional schema refresh run under a 480000 ms (eight-minute)
            // timeout, and the previous value is restored before returning.
            Server.Timeout = 480000;
            int ConnID = this.Server.ServiceProxy.SAVE_Connection(connection);
            // The server-assigned ID is written onto the passed object and also returned to the
            // caller.
            connection.ID = ConnID;
            ProgressMessage(GlobalLocalizedStrings.Localize("MSG_ConnectionSaved"));
            if (connection.ForceSchemaRefresh)
            {
                ProgressMessage(GlobalLocalizedStrings.Localize("MSG_RefreshSchema"));

                this.Server.ServiceProxy.REFRESH_Schema(connection);
                
                ProgressMessage(GlobalLocalizedStrings.Localize("MSG_SchemaRefreshed"));
            }
            Server.Timeout = Timeout;
            return ConnID;
        }
    }
}
