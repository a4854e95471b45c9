/*
 * Resolves a DFS path to a concrete UNC path through Netapi32 P/Invoke. NetDfsGetClientInfo
 * returns the DFS entry that contains the input path. NetDfsGetInfo at level 3 then lists that
 * entry's storages, and the first storage with State 2 supplies the server and share. The rest of
 * the input path below the entry is appended to that share. Native buffers are copied into managed
 * structs before they are freed, and each failure ends in a generic Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// see more here: http://www.pinvoke.net/default.aspx/netapi32.netdfsgetclientinfo
    /// https://social.msdn.microsoft.com/Forums/vstudio/en-US/24bf6abc-0da1-49f8-b764-78d4afe681a2/cannot-access-dfs-share-path-but-can-access-server-and-resources-by-mapping-drive?forum=netfxbcl
    /// </summary>
    public static class DFSHelper
    {
        /// <summary>
        /// Desc : This class is imported from the file Dfsm.h in Windows SDK
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DFS_INFO_3
        {
            /// <summary>
            /// Sequential Unicode layout: field order and types must match the native level-3
            /// structure for PtrToStructure to read it correctly.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string EntryPath;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;

            public uint State;

            public uint NumberOfStorages;

            /// <summary>
            /// Points to an unmanaged array of NumberOfStorages DFS_STORAGE_INFO entries, which is
            /// valid only until the owning buffer is freed.
            /// </summary>
            public IntPtr Storages;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DFS_INFO_1
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string EntryPath;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DFS_STORAGE_INFO
        {
            public int State;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ServerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ShareName;
        }

        /// <summary>
        /// The API allocates the buffer returned in Buffer, and the caller must release it with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int NetDfsGetInfo
        (
            [MarshalAs(UnmanagedType.LPWStr)] string EntryPath, 
            [MarshalAs(UnmanagedType.LPWStr)] string ServerName, 
            [MarshalAs(UnmanagedType.LPWStr)] string ShareName,
            int Level, ref IntPtr Buffer
        );

        [DllImport("Netapi32.dll", SetLastError = false)]
        public static extern int NetDfsGetClientInfo
        (
            [MarshalAs(UnmanagedType.LPWStr)] string EntryPath,
            [MarshalAs(UnmanagedType.LPWStr)] string ServerName,
            [MarshalAs(UnmanagedType.LPWStr)] string ShareName,
            int Level, 
            [Out] out IntPtr Buffer
        );

        [DllImport("Netapi32.dll", SetLastError = false)]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        public static string TranslateDFSPathToUNCPath(string dfsPath, int level = 3)
        {
            var stuff = new DirectoryInfo(dfsPath);
            stuff.Refresh();
            int result;
            IntPtr ptrResult;
            // The level defaults to 3, and the buffer is always read as DFS_INFO_3 below.
            result = NetDfsGetClientInfo(dfsPath, null, null, level, out ptrResult);

            if (result == ErrorCodes.ERROR_SUCCESS)
            {
                // PtrToStructure copies the strings into managed fields, which is why the buffer
                // can be freed before EntryPath is used.
                var dfsInfo3 = (DFS_INFO_3)Marshal.PtrToStructure(ptrResult, typeof(DFS_INFO_3));
                NetApiBufferFree(ptrResult);
                var servers = GetActiveServersPKI(dfsInfo3.EntryPath);

                // Removes the entry path plus one character, then trims leading backslashes. With
                // an entry path of n characters, the first n+1 characters go, so for an input like
                // \\dfs\tags\Foo\Bar the trailing Foo\Bar remains.
                string remainingTags = dfsPath.Remove(0, 1 + dfsInfo3.EntryPath.Length).TrimStart('\\'); // remove \\DFSName\Tags\ from \\DFSName\Tags\Foo\Bar

                // Only the first active target is used, and the list is never empty because
                // GetActiveServersPKI throws when no target is found.
                if (string.IsNullOrWhiteSpace(remainingTags))
                    return @"\\" + servers[0].Key + @"\" + servers[0].Value; //e.g \\Server\SHARE
                else
                    return @"\\" + servers[0].Key + @"\" + servers[0].Value + @"\" + remainingTags; //e.g \\Server\SHARE\Foo\Bar
            }

            // Any non-success code from NetDfsGetClientInfo ends here, with the code in the
            // message.
            throw new Exception($"There is a problem resolving the dfsPath: '{dfsPath}'. Error code: {result}");
        }
        
        /// <summary>
        /// Get List with possible targets of DFS Path
        /// </summary>
        /// <param name="sdfEntryPath">EntryPath - DFS Path</param>
        /// <returns></returns>
        private static List<KeyValuePair<string, string>> GetActiveServersPKI(string sdfEntryPath)
        {
            var servers = new List<KeyValuePair<string, string>>();
            IntPtr ptrResult = IntPtr.Zero;
            int result;
            result = NetDfsGetInfo(sdfEntryPath, null, null, 3, ref ptrResult);
            if (result == ErrorCodes.ERROR_SUCCESS)
            {
                var objLink = (DFS_INFO_3)Marshal.PtrToStructure(ptrResult, typeof(DFS_INFO_3));
                for (var count = 0; count < (int)objLink.NumberOfStorages; count++)
                {
                    // Element i sits at Storages + i * SizeOf(DFS_STORAGE_INFO); for example,
                    // entry 2 starts two struct sizes past the base pointer.
                    var dfsStorageInfo = (DFS_STORAGE_INFO)Marshal.PtrToStructure(new IntPtr(objLink.Storages.ToInt64()
                        + count * Marshal.SizeOf(typeof(DFS_STORAGE_INFO))), typeof(DFS_STORAGE_INFO));
                    // Only storages whose State equals 2 are kept, in the order the API returns
                    // them.
                    if (dfsStorageInfo.State == 2)
                        servers.Add(new KeyValuePair<string, string>(dfsStorageInfo.ServerName, dfsStorageInfo.ShareName));
                }
                // The buffer is freed after the loop because the storage array lives inside it.
                NetApiBufferFree(ptrResult);
            }
            // An API failure and an entry without a matching storage both end up here with an
            // empty list.
            if (servers.Count == 0)
                throw new Exception("Failed to find an active host for the specified entry path: '" + sdfEntryPath + "'");

            return servers;
        }
    }
}
