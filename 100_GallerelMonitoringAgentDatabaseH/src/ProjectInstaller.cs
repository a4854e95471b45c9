/*
 * Registers a Windows service installer with installation tools; the designer half names the
 * service and adds both installers.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Gallerel.MonitoringAgent.DatabaseHost
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller statusServiceInstaller;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            // Creates both installer fields and adds them to Installers; they stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
