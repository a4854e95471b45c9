namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings;

/// <remarks />
public enum ProxyTypesEnum
{
    /// <remarks />
    None,

    /// <remarks />
    Socks4,

    /// <remarks />
    Socks5,

    /// <remarks />
    Http
}
