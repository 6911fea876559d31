/*
 * Installer class picked up by installation tools through RunInstaller(true). InitializeComponent
 * registers the service to run as LocalSystem with automatic start, and after uninstall the
 * handler empties both event logs that Service1 and Talk2Wmi write.
 */
using System.Configuration.Install;
using System.Diagnostics;
using System.Security.Principal;

namespace HotkeyService
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller1_AfterUninstall(object sender, InstallEventArgs e)
        {
            EventLog log_out = new EventLog();
            EventLog log_in  = new EventLog();

            log_out.Source = "PowerBIOSServer_Out";
            log_out.Log = "OutLog";
            log_out.Clear();

            log_in.Source = "PowerBiosServerSource";
            log_in.Log = "PowerBiosServerLog";
            log_in.Clear();
        }
    }
}
