/*
 * Lists pipeline source kinds, each pinned to an explicit integer value.
 */
namespace Gallerel.Agent.FileFolder.DataPipelines;

public enum SourceType
{
    SmbWindowsMonitoring = 0,
    FtpMonitoring = 1,
    SshMonitoring = 2,
    NfsMonitoring = 3,
    AIDiagnostics = 4
}
