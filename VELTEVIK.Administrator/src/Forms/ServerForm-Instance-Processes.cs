/*
 * Refreshes the local copies of the server's process plugin assemblies and reloads the process and
 * data-service templates from them. Leftover folders whose name starts with "temp" under
 * ProcessPath are deleted. A new folder named temp plus the current process ID is then filled with
 * the downloaded files. ProcessPath is pointed at it before both plugin loads run, so the
 * templates come from the fresh copies.
 */
using System;
using System.IO;

using VELTEVIK.Types;
using VELTEVIK.Common;
using System.Diagnostics;

namespace VELTEVIK.Administrator.Forms
{
    public partial class ServerForm
    {
        private void SynchProcessPlugins()
        {
            //Cleanup old temp directories
            foreach (string dir in Directory.GetDirectories(VeltevikGlobalConfig.Instance.ProcessPath))
            {
                if (dir.Substring(dir.LastIndexOf('\\')).TrimStart('\\').ToLower().StartsWith("temp"))
                {
                    try { Directory.Delete(dir, true); }
                    catch { }
                }
            }

            string path = VeltevikGlobalConfig.Instance.ProcessPath.TrimEnd('\\')+@"\temp" + Process.GetCurrentProcess().Id.ToString();
            DirectoryInfo t = new DirectoryInfo(path);
            t.Create();

            foreach (string remoteFile in Server.ServiceProxy.GET_Process_Assembly_List())
            {
                FileInfo rfi = new FileInfo(remoteFile);
                string baseDir = t.FullName.TrimEnd('\\')+@"\";
                string localFile = baseDir;
                // Files under a VELTEVIK\processes\ folder keep their relative path, so
                // ...\VELTEVIK\processes\sub\a.dll becomes <temp>\sub\a.dll; other files land
                // directly in the temp folder.
                if (remoteFile.Contains(@"VELTEVIK\processes\"))
                {
                    localFile += remoteFile.Split(new string[] { @"VELTEVIK\processes\" }, StringSplitOptions.None)[1];
                }
                else
                {
                    localFile += rfi.Name;
                }
                // The path is normalized, and any file that would resolve outside the temp folder,
                // for example through ..\ segments, is skipped.
                localFile = Path.GetFullPath(localFile);
                if (!localFile.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    continue;
                DownloadFile(remoteFile, localFile);
                OnLocalMessage(new VeltevikMessageFeedback("Download " + rfi.Name));
            }

            VeltevikGlobalConfig.Instance.ProcessPath = t.FullName.TrimEnd('\\') + @"\";
            // Both template lists load from the same folder, one for process types and one for
            // data-service types.
            ProcessTemplates = VeltevikPluginLoader<ProcessBase>.LoadPlugins(VeltevikGlobalConfig.Instance.ProcessPath);
            DataServiceTemplates = VeltevikPluginLoader<DataServiceBase>.LoadPlugins(VeltevikGlobalConfig.Instance.ProcessPath);
        }
    }
}
