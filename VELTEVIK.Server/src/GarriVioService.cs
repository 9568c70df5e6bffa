/*
 * Runs as a Windows service that loads the global configuration on start and hosts one GarriVio
 * instance as a TCP service on the configured port. When enabled in the configuration, it also
 * opens an HTTP host on localhost for VeltevikService and one for each configured custom web
 * service. Client connect and disconnect events from the TCP server are forwarded to that same
 * GarriVio instance. If an exception escapes the TCP setup, it is logged, whatever started is
 * stopped, and a one-shot timer retries the whole start five minutes later.
 */
#region Using

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Timers;

using System.ServiceModel;
using System.ServiceModel.Web;

using Hik.Communication.ScsServices.Service;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.Scs.Communication.EndPoints;

using VELTEVIK.Common;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;

#endregion

namespace VELTEVIK.Server
{
    public class GarriVioService : ServiceBase
    {
        /// <summary>
        /// Set by StartServer and cleared by StopServer; StopServer treats null as nothing running,
        /// so a second stop does nothing.
        /// </summary>
        private IScsServiceApplication Server;
        /// <summary>
        /// The one GarriVio object registered as the IGarriVio implementation; it also receives the
        /// connect and disconnect callbacks and is handed a reference back to Server.
        /// </summary>
        private GarriVio ServerClass;
        private ServiceHost VeltevikServiceHost;
        /// <summary>
        /// A new timer is created by each failed start attempt and holds the pending retry.
        /// </summary>
        private Timer RestartTimer;
        private IContainer components;

        #region Constructor

        public GarriVioService()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventhandlers

        protected override void OnStart(string[] args)
        {
            this.StartServer();
        }

        protected override void OnStop()
        {
            this.StopServer();
        }

        #endregion

        #region starting the server

        private void StartServer()
        {
            try
            {
                // Configuration is loaded on every attempt, including timer retries, before the
                // port is read from it.
                VeltevikGlobalConfig.Instance.LoadConfig();
                int port = VeltevikGlobalConfig.Instance.GarriVioPort;
                base.EventLog.WriteEntry(GlobalLocalizedStrings.Localize("MSG_CreateServer") + port.ToString(), System.Diagnostics.EventLogEntryType.Information);

                ServerClass = new GarriVio();
                ServerClass.SERVER_MESSAGE += new VELTEVIK.Types.Delegates.VoidDelegate<VeltevikMessage>(ServerClass_Message);
                ServerClass.SERVER_ERROR += new Delegates.VoidDelegate<string, Exception>(ServerClass_Error);
                ServerClass.ServerPort = port;

                base.EventLog.WriteEntry(GlobalLocalizedStrings.Localize("MSG_StartServer"));

                Server = ScsServiceBuilder.CreateService(new ScsTcpEndPoint(ServerClass.ServerPort));

                // Both handlers are attached before Start, so every connection the server accepts
                // is reported to ServerClass.
                this.Server.ClientConnected += (sender, myServiceClientEventArgs) =>
                {
                    ServerClass.OnClientConnected(sender, myServiceClientEventArgs);
                };

                this.Server.ClientDisconnected += (sender, myServiceClientEventArgs) =>
                {
                    ServerClass.OnClientDisconnected(sender, myServiceClientEventArgs);
                };

                this.Server.AddService<IGarriVio, GarriVio>(ServerClass);
                this.Server.Start();
                // GarriVio receives the running service application only after Start succeeds, and
                // before OnStartUp is called.
                ServerClass.GlobalServiceApplication = Server;

                ServerClass.OnStartUp(true);

                // Start any Webservices
                if (VeltevikGlobalConfig.Instance.VeltevikServiceEnable)
                {
                    base.EventLog.WriteEntry(GlobalLocalizedStrings.Localize("MSG_StartWebservice"));

                    string serviceUrl = string.Format("http://localhost:{0}/VeltevikService", VeltevikGlobalConfig.Instance.VeltevikServicePort);
                    this.VeltevikServiceHost = new WebServiceHost(typeof(VELTEVIK.Server.VeltevikService), new Uri(serviceUrl));

                    // A failure here is only logged; the TCP server keeps running and no restart
                    // is scheduled.
                    try
                    {
                        this.VeltevikServiceHost.Open();
                        StringBuilder sbServices = new StringBuilder();

                        sbServices.AppendLine(GlobalLocalizedStrings.Localize("MSG_StartedWebservice"));
                        foreach (Uri baseAddress in this.VeltevikServiceHost.BaseAddresses)
                        {
                            sbServices.AppendLine(baseAddress.ToString());
                        }

                        base.EventLog.WriteEntry(sbServices.ToString());
                    }
                    catch (Exception ex)
                    {
                        base.EventLog.WriteEntry(GlobalLocalizedStrings.Localize("ERR_StartWebservice") + " " + VeltevikUtils.FormatException(ex));
                    }

                    // Start any custom VeltevikService webservices
                    foreach (WebServiceBase ws in VeltevikGlobalConfig.Instance.WebServiceTypes)
                    {
                        base.EventLog.WriteEntry(string.Format(GlobalLocalizedStrings.Localize("MSG_StartCustomWebservice"),ws.GetType().Name));

                        string wsUrl = string.Format("http://localhost:{0}/" + ws.GetType().Name, VeltevikGlobalConfig.Instance.VeltevikServicePort);
                        ServiceHost host = new WebServiceHost(ws.GetType(), new Uri(wsUrl));

                        try
                        {
                            host.Open();
                            StringBuilder sbServices = new StringBuilder();

                            sbServices.AppendLine(string.Format(GlobalLocalizedStrings.Localize("MSG_StartedCustomWebservice"),ws.GetType().Name));
                            foreach (Uri baseAddress in host.BaseAddresses)
                            {
                                sbServices.AppendLine(baseAddress.ToString());
                            }

                            base.EventLog.WriteEntry(sbServices.ToString());
                        }
                        catch (Exception ex)
                        {
                            base.EventLog.WriteEntry(string.Format(GlobalLocalizedStrings.Localize("ERR_StartCustomWebservice"),ws.GetType().Name) + " " + VeltevikUtils.FormatException(ex));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The raw exception is logged as an Error, followed by the localized failure
                // notice as Information.
                base.EventLog.WriteEntry(ex.Message + " " + ex.StackTrace, EventLogEntryType.Error);
                base.EventLog.WriteEntry(GlobalLocalizedStrings.Localize("ERR_StartServer"), EventLogEntryType.Information);

                // create restart timer
                this.RestartTimer = new Timer(5 * 60 * 1000);
                // With AutoReset off the timer fires once, after 5 * 60 * 1000 = 300000 ms, i.e.
                // five minutes; if that retry fails too, this catch arms a fresh timer.
                this.RestartTimer.AutoReset = false;
                this.RestartTimer.Elapsed +=new ElapsedEventHandler(RestartTimer_Elapsed);
                this.RestartTimer.Start();

                try
                {
                    // Tears down whatever was started before the failure; exceptions are swallowed
                    // so the retry timer stays armed. If Server was never assigned, StopServer
                    // returns at once.
                    this.StopServer();
                }
                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the retry runs
        /// StartServer off the service control thread.
        /// </summary>
        void RestartTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.StartServer();
        }

        private void StopServer()
        {
            // Null when the server was never started or was already stopped, so OnStop after a
            // failed start does nothing further.
            if (this.Server == null) return;            
            // GarriVio is told about the shutdown before the TCP server is stopped and released.
            ServerClass.OnShutDown();
            this.Server.Stop();
            this.Server = null;
        }

        #region Servermessages

        void ServerClass_Error(string sender, Exception args)
        {
        }

        void ServerClass_Message(VeltevikMessage message)
        {
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Sage CRM Integration Server";
        }
    }


    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run hands the service to the Service Control Manager and blocks until
            // the service stops.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new GarriVioService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
