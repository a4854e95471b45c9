using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// Win32 error codes the network calls return.
    /// </summary>
    public static class ErrorCodes
    {
        public const int ERROR_SUCCESS = 0;
    }

    /// <summary>
    /// Connects a UNC share with the given credentials (mpr.dll, Windows only) until disposed; a
    /// failed connection throws a Win32Exception with the error code.
    /// </summary>
    public sealed class NetworkConnection : IDisposable
    {
        private readonly string _networkName;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NetResource
        {
            public ResourceScope Scope;
            public ResourceType ResourceType;
            public ResourceDisplaytype DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        public NetworkConnection(string networkName, NetworkCredential credentials)
        {
            _networkName = networkName;

            var netResource = new NetResource
            {
                Scope = ResourceScope.GlobalNetwork,
                ResourceType = ResourceType.Disk,
                DisplayType = ResourceDisplaytype.Share,
                RemoteName = networkName
            };

            var userName = string.IsNullOrEmpty(credentials.Domain) ? credentials.UserName : $@"{credentials.Domain}\{credentials.UserName}";

            var result = WNetAddConnection2(netResource, credentials.Password, userName, 0);

            if (result != ErrorCodes.ERROR_SUCCESS)
                throw new Win32Exception(result, $"Error connecting to the remote share '{networkName}'");
        }

        public void Dispose() => WNetCancelConnection2(_networkName, 0, true);
    }
}
