namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Interface for Windows DFS (Distributed File System) service operations.
/// Provides methods for resolving DFS paths and detecting DFS namespace paths.
/// </summary>
public interface IDfsService
{
    /// <summary>
    /// Resolves DFS path to actual file system location.
    /// </summary>
    /// <param name="dfsPath">DFS path (e.g., \\domain\namespace\folder or \\server\namespace\folder).</param>
    /// <returns>Actual UNC path from DFS referral (e.g., \\fileserver\folder).</returns>
    /// <exception cref="FileFolderFatalException">Thrown when DFS path resolution fails.</exception>
    string ResolveDfsPath(string dfsPath);

    /// <summary>
    /// Detects if a path is a DFS (Distributed File System) namespace path.
    /// DFS paths use domain or server namespace patterns.
    /// </summary>
    /// <param name="path">Path to check.</param>
    /// <returns>True if path is UNC and likely a DFS namespace path; otherwise, false.</returns>
    bool IsDfsPath(string path);
}
