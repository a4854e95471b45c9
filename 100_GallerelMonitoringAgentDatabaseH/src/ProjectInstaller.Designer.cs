namespace Gallerel.MonitoringAgent.DatabaseHost
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Designer support - do not modify the following code 
        /// or move it into the Form.cs or Form.vb.  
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
            this.serviceInstaller1.ServiceName = "IM.DatabaseMonitoringWindowsHost";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.statusServiceInstaller,
            this.serviceInstaller1});

        }
    }
}
