namespace Aspire.Hosting;

/// <summary>
/// Controls how Gallerel's local .NET host endpoints choose a host port.
/// </summary>
public enum GallerelHostPortMode
{
    /// <summary>
    /// Uses the configured stable port and only falls back when that endpoint cannot bind.
    /// </summary>
    Stable,

    /// <summary>
    /// Uses a free OS-assigned port during this hosting session only.
    /// </summary>
    Dynamic,
}
