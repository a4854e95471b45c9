/*
 * Asks the Windows DFS client in Netapi32 about a path. ResolveDfsPath reads level-3 info to build
 * a UNC path on the first storage target. IsDfsPath uses a level-1 query as a yes/no test. Each
 * successful query returns a buffer that is released with NetApiBufferFree once it has been read.
 */
using System.Runtime.InteropServices;

using Gallerel.Agent.FileFolder.Abstractions;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// Resolves a DFS path to the UNC path of its first storage target through the Windows DFS client
/// (Netapi32); elsewhere the call fails.
/// </summary>
public sealed class DfsService : IDfsService
{
    /// <summary>
    /// Field order and types mirror the native structure, and Marshal.PtrToStructure reads them by
    /// position. Reordering or retyping a field corrupts every value after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DfsInfo3
    {
        public string EntryPath;
        public string Comment;
        public uint State;
        public uint NumberOfStorages;
        public IntPtr Storages;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DfsStorageInfo
    {
        public uint State;
        public string ServerName;
        public string ShareName;
    }

    [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetDfsGetClientInfo(string entryPath, string? serverName, string? shareName, int level, out IntPtr buffer);

    [DllImport("Netapi32.dll")]
    private static extern int NetApiBufferFree(IntPtr buffer);

    /// <summary>
    /// "\\corp\dfs\app\in" linked to "\\server1\share" gives "\\server1\share\in".
    /// </summary>
    public string ResolveDfsPath(string dfsPath)
    {
        var result = NetDfsGetClientInfo(dfsPath, null, null, 3, out var buffer);
        if (result != 0)
        {
            throw new IOException($"There is a problem resolving the dfsPath: '{dfsPath}'. Error code: {result}");
        }

        try
        {
            var info = Marshal.PtrToStructure<DfsInfo3>(buffer);
            if (info.NumberOfStorages == 0)
            {
                throw new IOException($"The DFS path '{dfsPath}' has no storage target.");
            }

            var storage = Marshal.PtrToStructure<DfsStorageInfo>(info.Storages);
            // Only the first storage target is used. The path is cut one character past
            // EntryPath's length, leading backslashes are trimmed, and Math.Min keeps the start
            // within the string. For example, with "\\corp\dfs\app\in" (17 characters) and an
            // EntryPath of "\corp\dfs\app" (14), the rest starts at 15 and is "in".
            var rest = dfsPath.Substring(Math.Min(dfsPath.Length, 1 + info.EntryPath.Length)).TrimStart('\\');
            var share = $@"\\{storage.ServerName}\{storage.ShareName}";
            return rest.Length == 0 ? share : share + @"\" + rest;
        }
        finally
        {
            NetApiBufferFree(buffer);
        }
    }

    public bool IsDfsPath(string path)
    {
        // Paths not starting with "\\" are rejected before any native call; after that, any
        // nonzero result counts as not DFS.
        if (!path.StartsWith(@"\\", StringComparison.Ordinal) || NetDfsGetClientInfo(path, null, null, 1, out var buffer) != 0)
        {
            return false;
        }

        NetApiBufferFree(buffer);
        return true;
    }
}
