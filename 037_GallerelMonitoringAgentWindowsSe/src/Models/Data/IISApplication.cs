namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// ApplicationPoolsupported has an internal setter, so only this assembly can change it.
/// </summary>
public class IISApplication : NamedUsage
{

    /// <summary>
    /// Supported in PowerShell on non Windows OS.
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/microsoft.web.administration.application.applicationpoolname"/> Application.ApplicationPoolName Property.
    /// </summary>
    public bool ApplicationPoolsupported { get; internal set; }

    public string Status { get; set; }
    public string StatusIcon { get; set; }
}
