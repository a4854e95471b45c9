// Stand-in for Windows PowerShell 5's runspaces (Runspace, RunspaceFactory, WSManConnectionInfo): a runspace
// cannot be opened here, locally or over WinRM, as on a machine without Windows PowerShell.
namespace System.Management.Automation.Runspaces
{
    public class RunspaceConnectionInfo
    {
    }

    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }

        public Uri ConnectionUri { get; }

        public string ShellUri { get; }

        public PSCredential Credential { get; }
    }

    public sealed class Runspace : IDisposable
    {
        internal Runspace(RunspaceConnectionInfo connectionInfo)
        {
            ConnectionInfo = connectionInfo;
        }

        public RunspaceConnectionInfo ConnectionInfo { get; }

        public void Open()
        {
            var target = ConnectionInfo is WSManConnectionInfo wsman ? wsman.ConnectionUri.ToString() : "this machine";
            throw new PlatformNotSupportedException($"Windows PowerShell is not available: cannot open a runspace on {target}.");
        }

        /// <summary>
        /// Dispose does nothing here, whereas the real runspace closes and frees its connection.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace(null);

        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo) => new Runspace(connectionInfo);
    }
}
