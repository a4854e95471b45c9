/*
 * A named IIS record with an integer status, log text, and a log-folder summary of directory,
 * bytes, file count and error.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class IIS : NamedUsage
{
    public int Status { get; set; }
    public string LogText { get; set; }
    public string LogDirectory { get; set; }
    public long LogTotalSizeBytes { get; set; }
    public int LogFileCount { get; set; }
    public string LogError { get; set; }
}
