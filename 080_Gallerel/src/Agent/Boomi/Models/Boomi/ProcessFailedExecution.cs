namespace Gallerel.Agent.Boomi.Models.Boomi;

/// <summary>
/// Groups, for one Boomi process, the atom, environment and folder it ran in with its failed and
/// in-process executions. Names and both lists start empty rather than null, so records can be
/// added without a null check.
/// </summary>
public class ProcessFailedExecution
{
    /// <summary>
    /// Gets or sets the Boomi process ID.
    /// </summary>
    public Guid ProcessId { get; set; }

    /// <summary>
    /// Gets or sets the Boomi atom ID.
    /// </summary>
    public Guid AtomId { get; set; }

    /// <summary>
    /// Gets or sets the process name.
    /// </summary>
    public string ProcessName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the atom/container name where the process ran.
    /// </summary>
    public string AtomName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the Boomi environment name.
    /// </summary>
    public string EnvironmentName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the full folder path in Boomi.
    /// </summary>
    public string FolderFullPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the list of failed executions.
    /// </summary>
    public List<ExecutionRecord> FailedExecutions { get; set; } = new();

    /// <summary>
    /// Gets or sets the list of in-process executions.
    /// </summary>
    public List<ExecutionRecord> InProcessExecutions { get; set; } = new();
}
