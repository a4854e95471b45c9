// Stand-in for Windows PowerShell 5's System.Management.Automation (PowerShell, PSObject, streams, PSCredential).
// The engine itself is not rebuilt: opening a runspace fails as on a machine without Windows PowerShell.
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Security;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell()
        {
        }

        public Runspace Runspace { get; set; }

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create() => new PowerShell();

        /// <summary>
        /// AddScript ignores the script and returns the same instance, whereas the real method adds
        /// it to the commands that Invoke runs.
        /// </summary>
        public PowerShell AddScript(string script) => this;

        /// <summary>A runspace never opens here, so there is nothing to run the script in.</summary>
        public Collection<PSObject> Invoke() => throw new InvalidOperationException("The runspace for the script is not open.");

        /// <summary>
        /// Stop does nothing here, while the real one stops a running pipeline.
        /// </summary>
        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }

        public override string ToString() => BaseObject?.ToString() ?? string.Empty;
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();

        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
    }

    public sealed class PSDataCollection<T> : Collection<T>
    {
    }

    public sealed class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override string ToString() => Exception?.Message ?? string.Empty;
    }

    public sealed class WarningRecord
    {
        public WarningRecord(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public SecureString Password { get; }
    }
}
