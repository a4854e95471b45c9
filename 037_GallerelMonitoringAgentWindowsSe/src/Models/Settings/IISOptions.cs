/*
 * IIS monitoring settings that start disabled. Log-file checks start on, with warning 512 and
 * error 1024, which the inline notes read as MB and GB. Bindings stays null until set, which
 * leaves those checks off.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class IISOptions : BasicOptions
{
    public IISOptions()
    {
        Enabled = false;
        LogFiles = new IISLogFilesOption
        {
            Enabled = true,
            WarningLimit = 512, // 512 MB
            ErrorLimit = 1024 // 1 GB
        };
    }

    public IISLogFilesOption LogFiles { get; set; }

    /// <summary>
    /// HTTPS binding checks (IISBindingHelper); null leaves them off.
    /// </summary>
    public IISBindingOptions Bindings { get; set; }
}

public class IISLogFilesOption : BasicOptions
{
    public double WarningLimit { get; set; }
    public double ErrorLimit { get; set; }
}
