using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Hik.Communication.ScsServices.Client;
using VELTEVIK.ClientServer;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Common;
using VELTEVIK.Types;
using VELTEVIK.Common.Licence;
using System.IO.Compression;
using System.Diagnostics;
using VELTEVIK.Administrator.Controls;

namespace VELTEVIK.Administrator.Forms
{
	public partial class ServerForm : Form
	{
        #region Variablen

        /// <summary>
        /// Aktiviert das gepufferte Zeichnen aller untergeordneten Steuerelemente.
        /// </summary>
        protected override CreateParams CreateParams
		{
		    get
		    {
		        CreateParams cp = base.CreateParams;
		        cp.ExStyle |= 0x02000000;
		        return cp;
		    }
		}

        #endregion

        #region Server
        #region Process
        /// <summary>
        /// Fragt alle Prozesse vom Server ab.
        /// Danach werden den Prozessen die zugehörigen Verbindungen zugewiesen.
        /// </summary>
        private void QueryProcesses()
        {
            int timeout = Server.Timeout;
            Server.Timeout = 120000;
            ProcessInstances = Server.ServiceProxy.GET_Process_List();
            Server.Timeout = timeout;

            foreach (var proc in ProcessInstances)
            {
                if (proc.Source == null)
                {
                    if (proc.SourceConnectionId.HasValue)
                    {
                        var ses = ConnectionInstances.Find(conn => conn.ID == proc.SourceConnectionId.Value);
                        if (ses != null)
                        {
                            proc.Source = ses;
                        }
                        else
                        {
                            OnLocalError(new Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_MissingSource"), proc.ToString(), proc.SourceConnectionId.Value)));
                        }
                    }
                }
                if (proc.Target == null)
                {
                    if (proc.TargetConnectionId.HasValue)
                    {
                        var ses = ConnectionInstances.Find(conn => conn.ID == proc.TargetConnectionId.Value);
                        if (ses != null)
                        {
                            proc.Target = ses;
                        }
                        else
                        {
                            OnLocalError(new Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_MissingTarget"), proc.ToString(), proc.TargetConnectionId.Value)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validiert den Prozess um sicherzustellen, dass er gespeichert werden kann.
        /// </summary>
        /// <param name="process">Der zu speichernde Prozess.</param>
        /// <returns>Exception, falls Prozess nicht valide. sonst null.</returns>
        private Exception ValidateProcess(ProcessBase process)
        {
            return null;
        }

        /// <summary>
        /// Speichert den Prozess.
        /// </summary>
        /// <param name="process">Der zu speichernde Prozess.</param>
        /// <param name="ProgressMessage">Delegat zur Statusanzeige.</param>
        /// <returns>Die ID des Prozesses.</returns>
        private int SaveProcess(ProcessBase process, Types.Delegates.VoidDelegate<string> ProgressMessage)
        {
            ProgressMessage(GlobalLocalizedStrings.Localize("MSG_SaveProcess"));
            return Server.ServiceProxy.SAVE_Process(process);
        }
        #endregion
        #region DataService
        /// <summary>
        /// Fragt alle Datadienste vom Server ab.
        /// Danach werden den Diensten die zugehörigen Prozesse zugewiesen.
        /// </summary>
        private void QueryDataServices()
        {
            int timeout = Server.Timeout;
            Server.Timeout = 120000;
            DataServiceInstances = Server.ServiceProxy.GET_DataService_List();
            Server.Timeout = timeout;

            foreach (var service in DataServiceInstances)
            {
                if (service.Process != null)
                {
                    var proc = ProcessInstances.Find(p => p.ID == service.Process.ID);
                    if (proc != null)
                    {
                        service.Source = proc.Source;
                        service.Target = proc.Target;
                    }
                    else
                    {
                        OnLocalError(new Exception(String.Format(GlobalLocalizedStrings.Localize("ERR_MissingProcess"), service.ToString(), service.Process.ID)));
                    }
                }
            }
        }

        /// <summary>
        /// Validiert den Datadienst um sicherzustellen, dass er gespeichert werden kann.
        /// </summary>
        /// <param name="service">Der zu validierende Datadienst.</param>
        /// <returns>Exception, falls Datadienst nicht valide. sonst null.</returns>
        private Exception ValidateDataService(DataServiceBase service)
        {
            return null;
        }

        /// <summary>
        /// Speichert den Datadienst.
        /// </summary>
        /// <param name="service">Der zu speichernde Datadienst.</param>
        /// <param name="ProgressMessage">Delegat zur Statusanzeige.</param>
        private int SaveDataService(DataServiceBase service, Types.Delegates.VoidDelegate<string> ProgressMessage)
        {
			if (VeltevikLicenceInfo.Instance.IsBasicVersion)
				service.AlwaysAdHoc = true;
			if (VeltevikLicenceInfo.Instance.IsBasicVersion)
				service.SaveToCRM = false;
			if (VeltevikLicenceInfo.Instance.IsBasicVersion)
				service.SupportAdHoc = true;
            ProgressMessage(GlobalLocalizedStrings.Localize("MSG_SaveDataservice"));
            return Server.ServiceProxy.SAVE_DataService(service);
        }
        #endregion
        #region File transfer
        /// <summary>
        /// Lädt eine Datei von dem Server herunter und legt es ab.
        /// </summary>
        /// <param name="remotePath">Quell Datei auf dem remote PC.</param>
        /// <param name="targetPath">Ziel Datei auf dem lokalen PC.</param>
        private void DownloadFile(string remotePath, string targetPath)
        {
            // Datei herunterladen
            byte[] data = Server.ServiceProxy.GET_FILE(remotePath);

            // Ordner anlegen falls nicht vorhanden
            FileInfo fi = new FileInfo(targetPath);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }

            // Datei ablegen
            File.WriteAllBytes(targetPath, data);
        }
        #endregion
        #region Global Configuration
        /// <summary>
        /// Validiert die globale Konfiguration.
        /// </summary>
        /// <param name="config">Die globale Konfiguration.</param>
        /// <returns>Exception, falls Configuration nicht valide. sonst null.</returns>
        private Exception ValidateConfig(VeltevikGlobalConfig config)
        {
            return null;
        }

        #endregion
        #region User Configuration
        /// <summary>
        /// Speichert die Nutzerkonfiguration.
        /// </summary>
        /// <param name="UserConfig">Die Nutzerkonfiguration.</param>
        /// <param name="ProgressMessage">Delegat zur Statusanzeige.</param>
        private int SaveUser(VeltevikUserConfig UserConfig, Types.Delegates.VoidDelegate<string> ProgressMessage)
        {
            ProgressMessage(GlobalLocalizedStrings.Localize("MSG_SaveUser"));
            var user = Server.ServiceProxy.SAVE_User(UserConfig.ToVeltevikUser());
            ProgressMessage(GlobalLocalizedStrings.Localize("MSG_UserSaved"));
            return user.ID;
        }

        /// <summary>
        /// Validiert die Nutzerkonfiguration.
        /// </summary>
        /// <param name="UserConfig">Die Nutzerkonfiguration.</param>
        /// <returns>Exception, falls Konfiguration nicht valide. sonst null.</returns>
        private Exception ValidateUser(VeltevikUserConfig UserConfig)
        {
            if (String.IsNullOrEmpty(UserConfig.Name))
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_MissingName"));
            if (String.IsNullOrEmpty(UserConfig.Logon))
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_MissingLogon"));
            if (Server.ServiceProxy.GET_User_List("(" + "user_name = '" + UserConfig.Name.ToEscapedSql() + "' OR user_logon = '" + UserConfig.Logon.ToEscapedSql() + "') AND user_id != " + UserConfig.ID).Count > 0)
                throw new Exception(GlobalLocalizedStrings.Localize("ERR_UserExists"));

            return null;
        }
        #endregion
        #endregion

        #region Tracing
        #region Output to Console

        /// <summary>
        /// Ausgabe in Console:
        /// Local    = als local ausgegebene Nachrichten
        /// </summary>
        private void OUTPUT_TO_LOCAL_CONSOLE(List<VeltevikMessage> Messages)
        {
            if (localConsole != null)
            {
                localConsole.AddMessages(Messages);
            }
        }
        /// <summary>
        /// Ausgabe im Server-Console.
        /// Fallback: Ausgabe im localen Console.
        /// </summary>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_SERVER_CONSOLE(List<VeltevikMessage> Messages)
        {
            var filteredMessages = Messages.FindAll(m => (int)m.Level <= ServerDebugLevel);
            if (filteredMessages.Count > 0)
            {
                if (serverConsole != null)
                {
                    serverConsole.AddMessages(filteredMessages);
                }
                else
                {
                    // fallback output
                    OUTPUT_TO_LOCAL_CONSOLE(filteredMessages);
                }
            }
        }
        /// <summary>
        /// Ausgabe im driesem Process Console.
        /// Fallback: Ausgabe im localen Console.
        /// </summary>
        /// <param name="ProcessId">Die ID des Prozesses.</param>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_PROCESS_CONSOLE(int ProcessId, List<VeltevikMessage> Messages)
        {
            var consoleControl = FindProcessTrackingControl(ProcessId);
            if (consoleControl != null)
            {
                consoleControl.AddMessages(Messages);
            }
            else
            {
                // fallback output
                OUTPUT_TO_LOCAL_CONSOLE(Messages);
            }
        }
        /// <summary>
        /// Ausgabe im diesem Datadienst Console.
        /// Fallback: Ausgabe im localen Console.
        /// </summary>
        /// <param name="ServiceId">Die ID des Datadienstes.</param>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_DATASERVICE_CONSOLE(int ServiceId, List<VeltevikMessage> Messages)
        {
            var consoleControl = FindDataServiceTrackingControl(ServiceId);
            if (consoleControl != null)
            {
                consoleControl.AddMessages(Messages);
            }
            else
            {
                // fallback output
                OUTPUT_TO_LOCAL_CONSOLE(Messages);
            }
        }

        #endregion
        #region Output to Logfile
        /// <summary>
        /// Ausgabe im Log Datei für lokal ausgegebene Nachrichten.
        /// </summary>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_LOCAL_LOGFILE(List<VeltevikMessage> Messages)
        {
            if (!VeltevikGlobalConfig.Instance.LogSupressLogFiles)
            {
                Messages.FindAll(m => (int)m.Level <= LocalDebugLevel).ForEach(m => { WRITE_TO_FILE("Client", m); });
            }
        }

        /// <summary>
        /// Ausgabe im Log Datei für vom Server empfangene Nachrichten.
        /// </summary>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_SERVER_LOGFILE(List<VeltevikMessage> Messages)
        {
            if (!VeltevikGlobalConfig.Instance.LogSupressLogFiles)
            {
                Messages.FindAll(m => (int)m.Level <= ServerDebugLevel).ForEach(m => { WRITE_TO_FILE("Server", m); });
            }
        }


        /// <summary>
        /// Ausgabe im Log Datei für lokal ausgegebene Nachrichten im Bezug auf Prozesse.
        /// </summary>
        /// <param name="ProcessId">Die ID des Prozesses.</param>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_PROCESS_LOGFILE(int ProcessId, List<VeltevikMessage> Messages)
        {
            if (!VeltevikGlobalConfig.Instance.LogSupressLogFiles)
            {
                Messages.FindAll(m => (int)m.Level <= ProcessDebugLevel).ForEach(m => { WRITE_TO_FILE("process_" + ProcessId, m); });
            }
        }
        /// <summary>
        /// Ausgabe im Log Datei für lokal ausgegebene Nachrichten im Bezug auf Datadienste.
        /// </summary>
        /// <param name="ServiceId">Die ID des Datadienstes.</param>
        /// <param name="Messages">Nachrichten zum Ausgeben.</param>
        private void OUTPUT_TO_DATASERVICE_LOGFILE(int ServiceId, List<VeltevikMessage> Messages)
        {
            if (!VeltevikGlobalConfig.Instance.LogSupressLogFiles)
            {
                Messages.FindAll(m => (int)m.Level <= DataserviceDebugLevel).ForEach(m => { WRITE_TO_FILE("service_" + ServiceId, m); });
            }
        }
        /// <summary>
        /// Schreibt die Nachricht in die angegebene Datei.
        /// </summary>
        /// <param name="Filename">Der Dateiname.</param>
        /// <param name="Message">Die Nachricht.</param>
        private void WRITE_TO_FILE(string Filename, VeltevikMessage Message)
        {
            StreamWriter writer = null;
            var start = DateTime.Now;
            while (start.AddSeconds(5) > DateTime.Now)
            {
                try
                {
                    string path = Application.StartupPath.TrimEnd('\\') + "\\" + @"LOGS\";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    writer = new StreamWriter(path + DateTime.Today.ToString("yyyy.MM.dd") + "_" + Filename + ".log", true, System.Text.Encoding.Default);
                    writer.WriteLine(Message.ToString());
                    writer.Close();
                    break;
                }
                catch (Exception)
                {
                    if (writer != null)
                        writer.Close();
                }
            }
        }
        #endregion
        #endregion

        private void SetEnabledTo(bool enabled)
        {
            if (RefreshProcessListTimer != null)
            {
                if (enabled)
                    RefreshProcessListTimer.Start();
                else
                    RefreshProcessListTimer.Stop();
            }
            if (PnlFeatures.InvokeRequired || pictureBox1.InvokeRequired)
            {
                // Invoke the same method on the GUI-Thread
                Invoke((Action)(() => { SetEnabledTo(enabled); }));
            }
            else
            {
                Cursor = enabled ? Cursors.Default : Cursors.WaitCursor;
                PnlFeatures.Enabled = enabled;
                pictureBox1.Visible = !enabled;
                DialogIsDisabled = !enabled;
                PnlStatus.Refresh();
            }
        }

        private void InitConsoles()
        {
            // local console
            localConsole = new OutputConsole() { Dock = DockStyle.Fill };
            tpLocalOutput.Controls.Add(localConsole);

            // server console
            serverConsole = new OutputConsole() { Dock = DockStyle.Fill };
            tpServerConsole.Controls.Add(serverConsole);
        }
    }
}
