using Gallerel.Agent.FileFolder.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.FileFolder.DataPipelines.Ftp.Models;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.DataPipelines.SmbWindows.Models;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.FileFolder.DataPipelines;

/// <summary>Union type grouping every monitor pipeline supported by this agent.</summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    /// <summary>Gets or sets how often connection-group resources (computer/share/export lists) are refreshed.</summary>
    public TimeSpan ResourceUpdateInterval { get; set; }

    /// <summary>Gets or sets the SMB pipeline configuration shared by local and network variants.</summary>
    public SmbWindowsUnionType? SmbWindowsType { get; set; }

    /// <summary>Gets or sets the FTP pipeline configuration.</summary>
    public FtpUnionType? FtpType { get; set; }

    /// <summary>Gets or sets the SSH/SFTP pipeline configuration.</summary>
    public SshUnionType? SshType { get; set; }

    /// <summary>Gets or sets the NFS pipeline configuration.</summary>
    public NfsUnionType? NfsType { get; set; }

    /// <summary>Gets or sets the AI-diagnostics pipeline configuration.</summary>
    public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }
}
