/*
 * Turns one ACK/NAK poll result into a monitored resource's status and log text. ApplyEvaluation
 * checks the failure signals in a fixed order: pause, endpoint-name problems, search exception,
 * missing 'Group by', then missing view or groups. The first one found sets the status and
 * returns. Only when none applies is the resource set to Ok with empty log text and handed,
 * together with the view, the groups and a clock built from the injected TimeProvider, to
 * AckNakEvaluator.EvaluateGroups. An exception from the evaluator is logged and reported as an
 * Error rather than thrown on.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Processes <see cref="AckNakMonitoringUnionType"/> data rows, maps them to <see cref="Resource"/> instances,
/// and returns a fully-shaped <see cref="AgentMessage"/>.
/// </summary>
public sealed class AckNakMonitorDataProcessor : MonitorViewProcessorBase<AckNakMonitoringUnionType>
{
    /// <summary>
    /// The clock source for each evaluation; it is read through CycleClock.FromTimeProvider on
    /// every ApplyEvaluation call, not captured once.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    public AckNakMonitorDataProcessor(
        ILogger<AckNakMonitorDataProcessor> logger,
        CategoryTypeService categoryTypes,
        TimeProvider timeProvider)
        : base(logger, categoryTypes)
    {
        // A null provider fails at construction, not later inside the evaluation try block where
        // it would surface as an evaluation error.
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.AckNak;

    /// <inheritdoc />
    protected override string MonitorType => "AckNak";

    /// <inheritdoc />
    protected override string DisplayName => "ACK/NAK";

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.AckNak.CategoryId;

    /// <inheritdoc />
    protected override AckNakMonitoringUnionType Extract(MonitorUnionType message) => message.AckNakType;

    /// <inheritdoc />
    protected override string EvaluationErrorLeadIn => EvaluationErrorText.AckNakLeadIn;

    /// <inheritdoc />
    protected override void ApplyEvaluation(Resource resource, AckNakMonitoringUnionType data)
    {
        // The pause check comes first, so a paused resource reports Ok even when the same poll
        // also carries a search exception or endpoint-name problems.
        if (data.PausedUntilUtc is { } pausedUntil)
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
            // The "u" pattern with the invariant culture renders the sortable universal form
            // ending in 'Z', the same on every server locale.
            resource.LogText = $"Monitoring is currently disabled until the override start date time {pausedUntil.UtcDateTime.ToString("u", System.Globalization.CultureInfo.InvariantCulture)} (UTC).";
            return;
        }

        // The Count > 0 pattern skips both a null list and an empty one, so only a real problem
        // list turns the resource to Error.
        if (data.EndpointNameProblems is { Count: > 0 } endpointNameProblems)
        {
            // One error per bad Endpoint ID name. Frontline support reads these end to end, so the
            // resource log carries the full sentences the configuration screen shows.
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            // Every problem becomes one sentence and the sentences are joined with single spaces,
            // so two bad names give two consecutive sentences.
            resource.LogText = EndpointNameProblemsLogText(endpointNameProblems);
            return;
        }

        // ReasonOf yields a reason only for FlowSearchRequestException, and LogApiMessageOf reads
        // only the inner exception, so either value can be null here.
        if (data.FlowSearchException is not null)
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = EvaluationErrorLogText(
                EvaluationErrorText.ReasonOf(data.FlowSearchException),
                EvaluationErrorText.LogApiMessageOf(data.FlowSearchException));
            return;
        }

        if (data.GroupByConfigError)
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = "This Log View configuration does not have an explicit 'Group by' search field.";
            // This is the only branch that also sets Description, giving the operator the remedy
            // as a separate field.
            resource.Description = "Use a Log View with at least one 'Group By' search field.";
            return;
        }

        // A poll that stopped before evaluation without setting any of the flags above still
        // reports Error, with neither a reason nor an API message.
        if (data.View is null || data.Groups is null)
        {
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = EvaluationErrorLogText(null, null);
            return;
        }

        // The status and log text are reset before the evaluator runs, so it receives the resource
        // in the Ok state with no text from an earlier branch.
        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
        resource.LogText = string.Empty;

        try
        {
            // Pass the TimeProvider-driven cycle clock rather than DateTimeOffset.UtcNow so the evaluator
            // uses the shared deterministic time source - see Models/CycleClock.cs.
            AckNakEvaluator.EvaluateGroups(data.View, data.Groups, CycleClock.FromTimeProvider(_timeProvider), resource, Logger);
        }
        catch (Exception ex)
        {
            // The resource name identifies the failing view in the agent log, while the resource
            // itself only gets the classified reason.
            Logger.LogError(ex, "Failed to evaluate the ACK/NAK correlation groups for '{Name}'", resource.Name);
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            // The API message is passed as null here even when the exception has an inner
            // LogApiResponseException, so only the reason reaches the text.
            resource.LogText = EvaluationErrorLogText(EvaluationErrorText.ReasonOf(ex), null);
        }
    }

    /// <summary>
    /// Composes the resource log text when an 'Endpoint ID' column could not be mapped to an endpoint id.
    /// </summary>
    /// <param name="problems">The problems collected while parsing the correlation columns.</param>
    /// <returns>
    /// One sentence per bad Endpoint ID name - frontline support reads these end to end, so they carry
    /// the full, actionable sentences the configuration screen shows.
    /// </returns>
    internal static string EndpointNameProblemsLogText(IReadOnlyList<EndpointNameProblem> problems) =>
        string.Join(" ", problems.Select(problem =>
            $"Endpoint name '{problem.Name}' in 'Endpoint ID' was not found in the Gallerel Repository Model. Check the spelling, or use the Endpoint ID."));
}
