/*
 * Combines the SSIS connection check outcome with the folder tree and the failed executions.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class SSISState
{
    public bool IsConnectionAvailable { get; set; }

    public Exception ConnectionException { get; set; }

    public List<SSISFolder> Folders { get; set; } = [];

    public List<SSISExecution> FailedExecutions { get; set; } = [];
}
