using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Base class for the view monitors that evaluate a set of configured rows and report one
/// <see cref="Resource"/> per row.
///
/// Each channel message is extracted to its runtime item and handled as an upsert or a delete. The
/// resources accumulate across messages in a shared <see cref="Resources"/> list.
///
/// A message with <see cref="MonitoringResultBase.InitialCollectionComplete"/> set is the completion
/// marker, which flips <see cref="InitialProsessingComplete"/> — it carries no evaluation and must not
/// be confused with an empty upsert batch. <see cref="MonitoringResultBase.Outcome"/> tells the
/// processor how to report, or keep, the resource's prior state.
///
/// The subclass supplies the handled type, the monitor type label, the default category id and the
/// function that extracts the runtime item from the channel message union. The shared pipeline then
/// dispatches the message to <see cref="ProcessAsync"/> on the data processor interface.
/// </summary>
public abstract class MonitorViewProcessorBase<TResult> : IMonitorProcessor<MonitorUnionType, SourceType>
    where TResult : MonitoringResultBase
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;

    /// <summary>
    /// <see cref="Resource.LogText"/> for a shot dropped while waiting for its scheduled time.
    /// </summary>
    private const string StartupTriggerSuppressedLogText = "Waiting for the next scheduled evaluation.";

    /// <summary>
    /// <see cref="Resource.LogText"/> for a configuration no interval can ever open.
    /// </summary>
    private const string InvalidSettingsSuppressedLogText = "No configured scheduling interval can ever open" +
        " (an unusable time range, or no day selected), so this configuration is never evaluated." +
        " Correct the scheduling intervals.";

    /// <summary>
    /// The type the shared data pipeline dispatches to this processor.
    /// </summary>
    public abstract SourceType HandledType { get; }

    /// <summary>
    /// Monitor type label used in the composite <see cref="ResourceKey"/>.
    /// </summary>
    protected abstract string MonitorType { get; }

    /// <summary>
    /// Friendly name used in log lines.
    /// </summary>
    protected abstract string DisplayName { get; }

    /// <summary>
    /// Category id stamped on the resource when the monitorable row is missing one.
    /// </summary>
    protected abstract int DefaultCategoryId { get; }

    /// <summary>
    /// Extract this monitor's runtime item from the channel message union. Returns null when the
    /// message does not carry a matching payload.
    /// </summary>
    protected abstract TResult? Extract(MonitorUnionType message);

    /// <summary>
    /// Maps resolved category ids to their names, stamped onto each resource for the front end.
    /// </summary>
    protected Gallerel.Agent.NonEvents.Services.CategoryTypeService CategoryTypes { get; }

    protected Microsoft.Extensions.Logging.ILogger Logger => _logger;

    /// <inheritdoc />
    public bool InitialProsessingComplete { get; private set; }

    /// <inheritdoc />
    public List<Resource> Resources { get; } = new();

    /// <summary>
    /// Live index of <see cref="Resources"/> by composite key so a re-emitted result updates its row
    /// in place instead of adding a duplicate tile.
    /// </summary>
    private readonly ConcurrentDictionary<ResourceKey, Resource> _resourceByKey = new();

    protected MonitorViewProcessorBase(
        Microsoft.Extensions.Logging.ILogger logger,
        Gallerel.Agent.NonEvents.Services.CategoryTypeService categoryTypes)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        CategoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
    }

    /// <summary>
    /// Shared handler that the Channel data service calls on every message. Messages of another
    /// type than <see cref="HandledType"/> are ignored. The runtime item is extracted from the union
    /// via <see cref="Extract"/>, and the resource is then upserted or removed in
    /// <see cref="Resources"/>.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // A message for another source type is ignored without a log line, because the shared
        // pipeline may hand every processor every message.
        if (message.Type != HandledType)
        {
            return Task.CompletedTask;
        }

        var data = Extract(message);
        // A null extraction means the union carried no payload of this processor's type; it is
        // logged and dropped so no tile is created from nothing.
        if (data is null)
        {
            this.Logger.LogWarning(
                "Received {DisplayName} message with null payload",
                DisplayName);
            return Task.CompletedTask;
        }

        // Once per shot marker, not a result: it carries no evaluation and only flips
        // InitialProsessingComplete.
        if (data.InitialCollectionComplete)
        {
            // The flag only ever goes from false to true here; nothing in this class resets it, so
            // a later marker changes nothing.
            this.InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        // A delete is checked after the completion marker, so a marker that also has Delete set
        // never removes a tile.
        if (data.Delete)
        {
            RemoveResource(data);
            return Task.CompletedTask;
        }

        // The resource is built even when the prior state is kept, because its identity fields
        // still overwrite the live row.
        var resource = CreateResource(data);
        var key = KeyFor(data);
        // ReusePriorState keeps a live row's status, log text and error code, but a key seen for
        // the first time is still added with the freshly built status.
        var keepPriorState = data.Outcome == CollectorOutcome.ReusePriorState;
        var updated = AddOrUpdate(resource, key, keepPriorState);

        if (keepPriorState)
        {
            this.Logger.LogDebug(
                "Kept the prior state of {DisplayName} {Resource} ({Category}) => {StatusCode}: {LogText}",
                DisplayName,
                key.ToDisplayString(),
                key.CategoryName,
                updated.StatusCode,
                updated.LogText);
        }
        else
        {
            this.Logger.LogDebug(
                "Evaluated {DisplayName} {Resource} ({Category}) => {StatusCode}: {LogText}",
                DisplayName,
                key.ToDisplayString(),
                key.CategoryName,
                updated.StatusCode,
                updated.LogText);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The key must be derived exactly as in CreateResource, or an update or delete would miss its
    /// row and a duplicate tile would appear. For example, CategoryId 0 with default 7 and an empty
    /// Application gives the key (MonitorType, Name, Name, 7).
    /// </summary>
    private ResourceKey KeyFor(TResult data)
    {
        // Zero and negative ids both fall back to the default, so a row without a category still
        // gets a stable key.
        var category = data.CategoryId > 0 ? data.CategoryId : DefaultCategoryId;
        var application = string.IsNullOrEmpty(data.Application) ? data.Name : data.Application;
        return new ResourceKey(MonitorType, application, data.Name, category);
    }

    private Resource CreateResource(TResult data)
    {
        // An empty Application falls back to the row name, the same rule KeyFor uses.
        var app = string.IsNullOrEmpty(data.Application) ? data.Name : data.Application;
        // With neither description set, the application description becomes empty rather than
        // null.
        var appDescription = data.ApplicationDescription ?? data.Description ?? string.Empty;
        var resource = new Resource
        {
            Name = data.Name,
            Description = data.Description ?? string.Empty,
            Application = app,
            ApplicationDescription = appDescription,
            CategoryId = data.CategoryId > 0 ? data.CategoryId : DefaultCategoryId,

            StatusCode = (Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto)ResourceStatusCode.Success,
            LogText = string.Empty,
        };

        // A non-evaluation outcome settles the resource without the per-view evaluation below.
        if (TryApplyOutcome(resource, data))
        {
            return resource;
        }

        // An exception from a subclass evaluation becomes an Error tile with a plain reason
        // instead of escaping to the pipeline and stopping later messages.
        try
        {
            ApplyEvaluation(resource, data);
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, "Failed to evaluate {DisplayName} {Resource}", DisplayName, resource.Name);
            resource.StatusCode = (Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto)ResourceStatusCode.Error;
            resource.LogText = this.EvaluationErrorLogText(EvaluationErrorText.ReasonOf(ex));
        }

        return resource;
    }

    /// <summary>
    /// The first sentence of the <see cref="ResourceStatusCode.Error"/> tile text every evaluation
    /// failure shares.
    /// </summary>
    protected virtual string EvaluationErrorLeadIn => "Failed to evaluate this view";

    /// <summary>
    /// What every collector says after the reason, so each just appends its own copy.
    /// </summary>
    protected virtual string EvaluationErrorTrailer => "See the agent diagnostics for details.";

    /// <summary>
    /// Composes the <see cref="ResourceStatusCode.Error"/> tile text: <see cref="EvaluationErrorLeadIn"/>,
    /// the plain-English reason when the failure was classified, then
    /// <see cref="EvaluationErrorTrailer"/>.
    /// </summary>
    protected string EvaluationErrorLogText(Gallerel.Agent.NonEvents.Services.FlowSearchFailureReason? reason) =>
        EvaluationErrorText.Compose(this.EvaluationErrorLeadIn, this.EvaluationErrorTrailer, reason);

    /// <summary>
    /// Settles a resource whose result carries no per-view evaluation: an evaluation that
    /// failed, a shot dropped while waiting for its scheduled time, or a configuration no
    /// interval can ever open. Returns <c>false</c> for any other outcome so the caller
    /// evaluates the result.
    /// </summary>
    private bool TryApplyOutcome(Resource resource, TResult data)
    {
        // StartupTriggerSuppressed reports Success, so a shot waiting for its scheduled time does
        // not show as a failure. InvalidSettingsSuppressed reports Error, because that
        // configuration is never evaluated.
        switch (data.Outcome)
        {
            case CollectorOutcome.EvaluationError:
                resource.StatusCode = (Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto)ResourceStatusCode.Error;
                resource.LogText = this.EvaluationErrorLogText(data.EvaluationErrorReason);
                return true;

            case CollectorOutcome.StartupTriggerSuppressed:
                resource.StatusCode = (Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto)ResourceStatusCode.Success;
                resource.LogText = StartupTriggerSuppressedLogText;
                return true;

            case CollectorOutcome.InvalidSettingsSuppressed:
                resource.StatusCode = (Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto)ResourceStatusCode.Error;
                resource.LogText = InvalidSettingsSuppressedLogText;
                return true;

            // ReusePriorState also lands here, so its resource is still evaluated before
            // AddOrUpdate decides whether to keep the old state.
            default:
                return false;
        }
    }

    /// <summary>
    /// Replaces the default status and log text with what the view's evaluation found. Runs after
    /// the name, description, application and category are set; the base implementation leaves the
    /// resource unchanged.
    /// </summary>
    protected virtual void ApplyEvaluation(Resource resource, TResult data)
    {
    }

    /// <summary>
    /// Inserts <paramref name="resource"/> or refreshes the live entry that already carries
    /// <paramref name="key"/>. Identity fields — name, description, category, application (and its
    /// description) — always follow the message. <paramref name="keepPriorState"/>
    /// (the <see cref="CollectorOutcome.ReusePriorState"/> outcome) leaves a live row's status,
    /// log text and error code as they were.
    /// Returns the row that ends up in <see cref="Resources"/>.
    /// </summary>
    private Resource AddOrUpdate(Resource resource, ResourceKey key, bool keepPriorState)
    {
        // Identity fields are copied onto the existing instance instead of swapping the object, so
        // the entry in Resources and the index stay the same reference.
        if (_resourceByKey.TryGetValue(key, out var existing))
        {
            existing.Name = resource.Name;
            existing.Description = resource.Description;
            existing.CategoryId = resource.CategoryId;
            existing.Application = resource.Application;
            existing.ApplicationDescription = resource.ApplicationDescription;
            if (!keepPriorState)
            {
                existing.StatusCode = resource.StatusCode;
                existing.LogText = resource.LogText;
                existing.ErrorCode = resource.ErrorCode;
            }
            return existing;
        }

        // The list and the index are written one after the other with no lock; only the dictionary
        // itself is concurrent.
        Resources.Add(resource);
        _resourceByKey[key] = resource;
        this.Logger.LogInformation(
            "Added {DisplayName} {Resource}",
            DisplayName,
            key.ToDisplayString());
        return resource;
    }

    /// <summary>
    /// Removes the resource identified by <paramref name="data"/> from the backing list, e.g. when the
    /// monitored configuration entry has been deleted. A resource that isn't tracked is silently
    /// ignored.
    /// </summary>
    private void RemoveResource(TResult data)
    {
        var key = KeyFor(data);

        // A key that isn't tracked, such as a delete for a row never added, is a no-op.
        if (_resourceByKey.TryGetValue(key, out var removed))
        {
            this.Logger.LogDebug(
                "Removing {DisplayName} {Resource} ({Category}) → {StatusCode}: {LogText}",
                DisplayName,
                key.ToDisplayString(),
                key.CategoryName,
                removed.StatusCode,
                removed.LogText);
            // Both the index and the list are updated, so a later upsert with the same key is
            // added as a new row.
            _resourceByKey.TryRemove(key, out _);
            // List.Remove compares by reference here, since the same instance was stored in both
            // places.
            Resources.Remove(removed);
            this.Logger.LogInformation(
                "Removed {DisplayName} {Resource}",
                DisplayName,
                key.ToDisplayString());
        }
    }
}
