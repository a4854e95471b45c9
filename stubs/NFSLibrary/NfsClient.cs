// Stand-in for NFSLibrary (not served): the client members 056 and 105 call (105 by the client's older name, NFSClient.NFSClient). Connect opens the TCP connection a real client starts with (portmapper 111, or 2049 for NFSv4) and fails as that client would when no server answers; this stand-in speaks no ONC RPC, so it never gets further.
using System.Net;
using System.Net.Sockets;
using System.Text;

using NFSLibrary.NFSClient;
using NFSLibrary.Protocols.Commons;

namespace NFSLibrary.NFSClient
{
    // Numbered as 105's settings store them (its NfsVersionList: 2, 3, 4).
    public enum NFSVersion
    {
        V2 = 2,
        V3 = 3,
        V4 = 4
    }

    public class NFSClient(NFSVersion version) : NfsClient(version)
    {
    }
}

namespace NFSLibrary.Protocols.Commons
{
    public enum NFSItemTypes
    {
        NFREG,
        NFDIR,
        NFFIFO
    }

    public class NFSAttributes
    {
        public NFSItemTypes NFSType { get; set; }
        public long Size { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime ModifiedDateTime { get; set; }
    }
}

namespace NFSLibrary
{
    public class NfsClient(NFSVersion version)
    {
        public void Connect(IPAddress address, int userId, int groupId, int commandTimeout, Encoding characterEncoding, bool useSecurePort, bool useCache, int nfsPort = 0)
        {
            var port = nfsPort > 0 ? nfsPort : version == NFSVersion.V4 ? 2049 : 111;
            using var socket = new TcpClient();
            var connect = socket.ConnectAsync(address, port);
            if (Task.WhenAny(connect, Task.Delay(commandTimeout)).GetAwaiter().GetResult() != connect)
                throw new TimeoutException($"{address}:{port} did not answer within {commandTimeout} ms.");
            connect.GetAwaiter().GetResult();
            throw new NotSupportedException($"{address}:{port} answered, but this NFSLibrary stand-in speaks no ONC RPC.");
        }

        public List<string> GetExportedDevices() => throw NotConnected();

        public void MountDevice(string deviceName) => throw NotConnected();

        public void UnMountDevice() => throw NotConnected();

        public List<string> GetItemList(string directoryFullName, bool excludeNavigationDots) => throw NotConnected();

        public NFSAttributes? GetItemAttributes(string itemFullName, bool throwExceptionIfNotFound) => throw NotConnected();

        public long Read(string fileFullName, long offset, long count, ref byte[] buffer) => throw NotConnected();

        public void CompleteIO() => throw NotConnected();

        public void Disconnect() => throw NotConnected();

        private static InvalidOperationException NotConnected() => new("The NFS client is not connected.");
    }
}
