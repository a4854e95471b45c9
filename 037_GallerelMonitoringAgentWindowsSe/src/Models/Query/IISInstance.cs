/*
 * Maps IIS WMI classes to objects through ORMi attributes: each class names its WMI class, and
 * each property names the WMI property it is filled from. IISBase holds the Name and numeric State
 * shared by sites, applications and pools, and derives a text label and an icon class string from
 * State. The three subclasses add their own WMI fields. HasException is true whenever Exception
 * holds a value. The setting classes at the end inherit WMIInstance directly and carry only a few
 * mapped fields.
 */
using ORMi;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Query;

public abstract class IISBase : WMIInstance
{
    [WMIProperty("Name")]
    public string Name { get; set; }
    [WMIProperty("State")]
    public uint State { get; set; }
    public Exception Exception { get; set; }
    public bool HasException => Exception != null;

    public string StateDescription => GetStateDescription(State);

    /// <summary>
    /// Only states 0 to 3 get a label; any other value, including 4 and 5, returns "Unknown".
    /// </summary>
    private string GetStateDescription(uint state)
    {
        switch (state)
        {
            case 0: return "Starting";
            case 1: return "Started";
            case 2: return "Stopping";
            case 3: return "Stopped";
        }

        return "Unknown";
    }

    /// <summary>
    /// Starting and Stopping share the warning icon. State 5 gets its own icon even though
    /// GetStateDescription reports it as "Unknown". Any unlisted value, such as 4, gives
    /// "fa-question-circle".
    /// </summary>
    public string StateIcon
    {
        get
        {
            string iconClass;
            switch (State)
            {
                case 0: // Starting
                    iconClass = "fa-exclamation-triangle text-warning";
                    break;
                case 1: // Started
                    iconClass = "fa-play-circle text-success";
                    break;
                case 2: // Stopping
                    iconClass = "fa-exclamation-triangle text-warning";
                    break;
                case 3: // Stopped
                    iconClass = "fa-stop-circle text-danger";
                    break;
                case 5: // Continuously crashing
                    iconClass = "fa-times-hexagon";
                    break;
                default:
                    iconClass = "fa-question-circle";
                    break;
            }
            return iconClass;
        }
    }
}

[WMIClass("Site")]
public class IISWebsite : IISBase
{
    [WMIProperty("Port")]
    public string Port { get; internal set; }

    [WMIProperty("IsFTP")]
    public bool IsFTP { get; internal set; }

    [WMIProperty("Id")]
    public string SiteId { get; internal set; }

}

[WMIClass("Application")]
public class IISWebApplication : IISBase
{
    [WMIProperty("ApplicationPoolName")]
    public string ApplicationPoolName { get; internal set; }
}

[WMIClass("ApplicationPool")]
public class IISApplicationPool : IISBase
{
    [WMIProperty("Is32BitMode")]
    public bool Is32BitMode { get; set; }
}

/// <summary>
    /// Instance of the IIS application pool settings
    /// </summary>
    [WMIClass("IISApplicationPoolSetting")]
    public class IISApplicationPoolSetting : WMIInstance
    {
		[WMIProperty("Name")]
	    public string Name { get; set; }
		/// <summary>
		/// Unlike IISBase.State, this state is mapped as a signed int.
		/// </summary>
		[WMIProperty("AppPoolState")]
		public int AppPoolState { get; set; }
	}

/// <summary>
    /// Instance of the IIS settings for the WebServer instance with the name read in the row
    /// </summary>
    [WMIClass("IISWebServerSetting")]
    public class IISWebServerSetting : WMIInstance
    {
    [WMIProperty("ServerComment")]
    public string ServerComment { get; set; }
}

/// <summary>
    /// Instance of the IIS virtual directory settings with the name read in the row
    /// </summary>
    [WMIClass("IISWebVirtualDirSetting")]
    public class IISWebVirtualDirSetting : WMIInstance
    {
        [WMIProperty("Name")] public string Name { get; set; }

        [WMIProperty("AppPoolId")] public string AppPoolId { get; set; }
    }
