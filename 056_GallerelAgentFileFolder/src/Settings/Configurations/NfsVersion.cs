namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Known NFS versions.
/// </summary>
public enum NfsVersion
{
    /// <summary>
    /// NFS version 2.
    /// </summary>
    V2 = 2,
    /// <summary>
    /// NFS version 3.
    /// </summary>
    V3 = 3,
    /// <summary>
    /// NFS version 4.
    /// </summary>
    V4 = 4
}
