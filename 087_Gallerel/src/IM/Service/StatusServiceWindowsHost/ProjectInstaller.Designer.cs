using System.ServiceProcess;

namespace IM.Service.StatusServiceWindowsHost
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private ServiceProcessInstaller statusServiceInstaller;
		private ServiceInstaller serviceInstaller1;
		// Required designer variable.
		private System.ComponentModel.IContainer components = null;

		public ProjectInstaller()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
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
			this.serviceInstaller1.ServiceName = "IM.AzureAppServicesStatusService";
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
				this.statusServiceInstaller,this.serviceInstaller1});

		}

		#endregion
	}
}
