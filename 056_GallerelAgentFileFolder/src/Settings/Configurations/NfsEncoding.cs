namespace Gallerel.Agent.FileFolder.Settings.Configurations;

/// <summary>
/// Encoding options for NFS file paths and names.
/// </summary>
public enum NfsEncoding
{
    /// <summary>
    /// ASCII encoding for file paths and names.
    /// </summary>
    ASCII,
    /// <summary>
    /// UTF-8 encoding for file paths and names.
    /// </summary>
    UTF8
}
