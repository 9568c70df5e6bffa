/*
 * Registers the program as an automatically starting Windows service running as LocalSystem, stops
 * any running instance before install or uninstall, and starts it once installation commits. The
 * constructor must call InitializeComponent so the installers and their event handlers exist
 * before setup runs.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace VELTEVIK.Server
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the service only after the install transaction has committed, so a rolled-back
        /// install leaves nothing running.
        /// </summary>
        protected override void OnCommitted(System.Collections.IDictionary savedState)
        {
            base.OnCommitted(savedState);
            ServiceController sc = new ServiceController(serviceInstaller1.ServiceName);
            sc.Start();
        }

        private void serviceInstaller1_BeforeInstall(object sender, InstallEventArgs e)
        {
            // Yields null when the service is not yet installed, as on a first install, so Stop is
            // skipped.
            ServiceController sc = ServiceController.GetServices().Where(s => s.ServiceName == serviceInstaller1.ServiceName).FirstOrDefault();
            if (sc != null && sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending) sc.Stop();
        }

        private void serviceInstaller1_BeforeUninstall(object sender, InstallEventArgs e)
        {
            ServiceController sc = ServiceController.GetServices().Where(s => s.ServiceName == serviceInstaller1.ServiceName).FirstOrDefault();
            // Stop only sends the request when the service is neither stopped nor already
            // stopping.
            if (sc != null && sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending) sc.Stop();
        }
    }
}
