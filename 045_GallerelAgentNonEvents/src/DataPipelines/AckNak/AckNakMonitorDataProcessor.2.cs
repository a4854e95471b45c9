/*
 * Turns each ACK/NAK collector message into the status and log text of a resource snapshot.
 * ApplyEvaluation checks the message's failure markers in a fixed order: search exception, missing
 * Group By, then absent view or groups. Any of these sets Error and returns before evaluation.
 * Only a message carrying both view and groups reaches AckNakEvaluator.EvaluateGroups.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// Processes ACK/NAK evaluation results into resource snapshots.
/// Errors and configuration problems travel as data, never as exceptions.
/// </summary>
public sealed class AckNakMonitorDataProcessor : MonitorViewProcessorBase<AckNakMonitoringUnionType>
{
    readonly TimeProvider _timeProvider;

    public AckNakMonitorDataProcessor(
        ILogger<AckNakMonitorDataProcessor> logger,
        CategoryTypeService categoryTypes,
        TimeProvider timeProvider)
        : base(logger, categoryTypes)
    {
        // Rejected at construction, so ApplyEvaluation can build its clock without a null check.
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public override SourceType HandledType => SourceType.AckNak;

    protected override string MonitorType => "AckNak";
    protected override string DisplayName => "ACK/NAK";
    protected override int DefaultCategoryId => CategoryTypes.AckNak.CategoryId;

    protected override AckNakMonitoringUnionType Extract(MonitorUnionType message) => message.AckNakType;

    protected override string EvaluationErrorLeadIn => "One or more errors occurred while evaluating the ACK/NAK resource";

    protected override void ApplyEvaluation(Resource resource, AckNakMonitoringUnionType data)
    {
        // Every message yields a snapshot. A failure during the Log View
        // search is stated exactly like an exception during the evaluation;
        // a broken configuration (no Group By field) shows up the same way.
        if (data.FlowSearchException is not null)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = EvaluationErrorLogText(EvaluationErrorText.ReasonOf(data.FlowSearchException));
            return;
        }

        if (data.GroupByConfigError)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = "This Log View configuration does not have an explicit 'Group by' search field.";
            resource.Description = "Use a Log View with at least one 'Group By' search field.";
            return;
        }

        // Reached when neither failure marker is set but no search result was attached; passing
        // null gives the error text no reason.
        if (data.View is null || data.Groups is null)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = EvaluationErrorLogText(null);
            return;
        }

        // The resource starts as Ok with empty log text before the resource itself is handed to
        // EvaluateGroups.
        resource.StatusCode = ResourceStatusCodeDto.Ok;
        resource.LogText = string.Empty;

        try
        {
            // The clock is taken from the TimeProvider at processing time, not from the
            // collector's cycle.
            AckNakEvaluator.EvaluateGroups(data.View, data.Groups, CycleClock.FromTimeProvider(_timeProvider), resource, Logger);
        }
        catch (Exception exception)
        {
            // An evaluation exception becomes Error status with its reason, worded like a search
            // failure.
            Logger.LogError(exception, "Failed to evaluate the ACK/NAK correlation groups for '{Name}'", resource.Name);
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = EvaluationErrorLogText(EvaluationErrorText.ReasonOf(exception));
        }
    }
}
