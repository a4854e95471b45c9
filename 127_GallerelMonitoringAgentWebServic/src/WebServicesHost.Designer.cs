using System.ComponentModel;

namespace Gallerel.MonitoringAgent.WebServicesHost
{
  public partial class WebServicesHost
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Managed components are disposed only on explicit disposal, not from a finalizer;
      // components is null until InitializeComponent runs.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      // Base cleanup runs in every case.
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
    }
    #endregion
  }
}
