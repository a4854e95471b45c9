namespace Gallerel.LogAgent.PickupServiceHost
{
    partial class PickupServiceHost
    {
        private System.ServiceProcess.ServiceController serviceController1;

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serviceController1 = new System.ServiceProcess.ServiceController();
        }

        #endregion
    }
}
