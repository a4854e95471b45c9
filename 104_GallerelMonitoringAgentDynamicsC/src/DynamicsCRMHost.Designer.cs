using Gallerel.Libraries.Service;
using System.ComponentModel;

namespace Gallerel.MonitoringAgent.DynamicsCRMHost
{
    public partial class DynamicsCRMHost
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
