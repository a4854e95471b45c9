using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Common properties for the per-source-type results the agent's background services
/// produce (the monthly intervals run and the ACK/NAK correlation poll).
/// </summary>
public abstract class MonitoringResultBase
{
    /// <summary>Gets or sets the <see cref="ConfigurationModel.Id"/> the result was collected for.</summary>
    /// <value>The configuration id of the source being collected for.</value>
    public Guid ConfigurationId { get; set; }

    /// <summary>Gets or sets the <see cref="ConfigurationModel.Description"/> the source exposes on the monitoring page.</summary>
    /// <value>The configured Description of the source; null when none was set.</value>
    public string? Description { get; set; }

    /// <summary>Gets or sets the <see cref="ConfigurationModel.Application"/> the source was registered in the platform under.</summary>
    /// <value>The configured Application name of the source; null when none was configured.</value>
    public string? ApplicationDescription { get; set; }

    /// <summary>Gets or sets the <see cref="CategoryType.CategoryId"/> assigned at result time for grouping on the monitoring page.</summary>
    /// <value>The category id the source's resource is emitted under.</value>
    public int CategoryId { get; set; }

    /// <summary>Gets or sets the name of the resource, taken from the source.</summary>
    /// <value>The resource name exposed on the monitoring page.</value>
    public string Name { get; set; } = string.Empty;

    /// <summary>Gets or sets the application the source was monitored as part of.</summary>
    /// <value>The application name exposed on the monitoring page.</value>
    public string Application { get; set; } = string.Empty;

    /// <summary>Gets or sets the kind of result contained on this instance, for the <see cref="MonitorViewProcessorBase{TData}"/> handoff.</summary>
    /// <value>The outcome the collector decided for this poll.</value>
    public CollectorOutcome Outcome { get; set; }

    /// <summary>Gets or sets the classified reason, when <see cref="Outcome"/> is <see cref="CollectorOutcome.EvaluationError"/>.</summary>
    /// <value>The specific cause of the evaluation failure; null when none was classified.</value>
    public FlowSearchFailureReason? EvaluationErrorReason { get; set; }

    /// <summary>Gets or sets the web client's error message, when <see cref="Outcome"/> is <see cref="CollectorOutcome.EvaluationError"/>.</summary>
    /// <value>The Web API's own complaint text, when the failure was a 400.</value>
    public string? EvaluationErrorLogApiMessage { get; set; }

    /// <summary>Gets or sets a value indicating whether the source was removed from the agent settings since the last poll.</summary>
    /// <value>True when the source should be removed from the monitoring output.</value>
    public bool Delete { get; set; }

    /// <summary>Gets or sets a value indicating whether the collector's first discovery poll has already run.</summary>
    /// <value>True when subsequent polls for the same source are evaluated.</value>
    public bool InitialCollectionComplete { get; set; }
}
