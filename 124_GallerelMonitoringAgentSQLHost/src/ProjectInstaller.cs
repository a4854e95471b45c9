/*
 * Installation tools pick this installer up, and it installs the service set up by
 * InitializeComponent.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Gallerel.MonitoringAgent.SQLHost
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            // Adds the process installer and the service installer to Installers.
            InitializeComponent();
        }
    }
}
