namespace Gallerel.Agent.FileFolder.Helpers;

/// <summary>
/// Refuses FTP paths that climb out of a folder with ".." segments (CWE-22).
/// </summary>
public static class FtpPathValidator
{
    public static void ThrowIfPathTraversal(string path)
    {
        if (path.Split('/', '\\').Contains(".."))
        {
            throw new ArgumentException($"The FTP path '{path}' is not allowed: it contains a '..' segment.", nameof(path));
        }
    }
}
