/*
 * Describes for the .NET installer tooling how to register the status service host.
 * RunInstaller(true) lets that tooling find this class. InitializeComponent adds a process
 * installer and a service installer under the name "IM.LogicAppsStatusService".
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace IM.Service.StatusServiceWindowsHost
{
    /// <summary>
    /// ProjectInstaller
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Despite its name, this is the process-level installer that holds the account settings;
        /// the service name is set on serviceInstaller1.
        /// </summary>
        private ServiceProcessInstaller statusServiceInstaller;
        private ServiceInstaller serviceInstaller1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// ProjectInstaller
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ProjectInstaller
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here, and only on an explicit Dispose; the
            // base class handles the rest.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusServiceInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // statusServiceInstaller
            // 
            this.statusServiceInstaller.Password = null;
            this.statusServiceInstaller.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.ServiceName = "IM.LogicAppsStatusService";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.statusServiceInstaller,
            this.serviceInstaller1});

        }

        #endregion
    }
}
