namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings;

/// <remarks />
public enum NfsEncoding
{
    /// <remarks />
    ASCII,

    /// <remarks />
    UTF8
}
