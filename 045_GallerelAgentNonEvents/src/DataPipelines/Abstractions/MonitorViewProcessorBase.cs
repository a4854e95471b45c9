/*
 * Turns each monitoring message of one source type into a Resource and keeps it in two places that
 * must stay in step: a dictionary keyed by ResourceKey and the public Resources collection.
 * ProcessAsync drops messages of other types, then routes the rest. The initial-collection marker
 * only sets InitialProsessingComplete. A Delete payload removes by key. Everything else is built
 * by CreateResource and stored by AddOrUpdate. CreateResource maps the shared collector outcomes
 * to fixed states and otherwise calls the derived ApplyEvaluation, turning any exception into a
 * Fault state. Updates find the old collection entry by reference to the instance the dictionary
 * holds, so both stores must always point at the same object.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

using System.Collections.Concurrent;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Collection of a specific monitoring type.
/// </summary>
/// <remarks>
/// Processor must implement: <see cref="HandledType"/>.<br />
/// Resource identity uses <see cref="ResourceKey"/> (<c>MonitorType, Application, Name, CategoryId</c>) — the persisted backend identity — never the mutable description or type strings.
/// </remarks>
/// <typeparam name="TResult">The type extracted from <see cref="MonitorUnionType"/>, that will be used.</typeparam>
public abstract class MonitorViewProcessorBase<TResult> : IMonitorProcessor<MonitorUnionType, SourceType> where TResult : MonitoringResultBase
{
    private readonly ILogger _logger;

    /// <summary>
    /// The log text for a trigger-gated query outside its time window — the collector deliberately skipped the query.
    /// </summary>
    private const string StartupTriggerSuppressedLogText = "Waiting for the next scheduled evaluation.";

    /// <summary>
    /// The log text for a configured scheduling interval that can never open (inverted time range or no weekday
    /// selected in any interval), so the monitor is never evaluated.
    /// </summary>
    private const string InvalidSettingsSuppressedLogText = "No configured scheduling interval can ever open (an unusable time range, or no day selected), so this configuration is never evaluated. Correct the scheduling intervals.";

    /// <summary>
    /// The source type handled by this processor.
    /// </summary>
    public abstract SourceType HandledType { get; }

    /// <summary>
    /// The database value for the monitor type — the persisted part of <see cref="ResourceKey"/>.
    /// </summary>
    protected abstract string MonitorType { get; }

    /// <summary>
    /// A human-readable description of the monitor type, used only for log lines — never as a persisted
    /// resource identity.
    /// </summary>
    protected abstract string DisplayName { get; }

    /// <summary>
    /// The persisted default category id.
    /// </summary>
    protected abstract int DefaultCategoryId { get; }

    /// <summary>
    /// Extracting data for current Monitor type.
    /// </summary>
    /// <param name="message">The monitoring message.</param>
    /// <returns>Specific monitoring message for current Monitor type.</returns>
    protected abstract TResult Extract(MonitorUnionType message);

    /// <summary>
    /// Service for category types.
    /// </summary>
    protected CategoryTypeService CategoryTypes { get; }

    /// <summary>
    /// Logger.
    /// </summary>
    protected ILogger Logger => _logger;

    /// <summary>
    /// Initial message received.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>
    /// Resource collection by key.
    /// </summary>
    private readonly ConcurrentDictionary<ResourceKey, Resource> _resourceByKey = new();

    /// <summary>
    /// Application Resource collection.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="MonitorViewProcessorBase{TResult}"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="categoryTypes">Service for category types.</param>
    protected MonitorViewProcessorBase(ILogger logger, CategoryTypeService categoryTypes)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        CategoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
    }

    /// <summary>
    /// Process message from client.
    /// </summary>
    /// <param name="message">The message to process.</param>
    /// <param name="token">The cancellation token.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // A message of another source type completes without touching any state, so only
        // HandledType messages ever reach Extract.
        if (message.Type != HandledType)
        {
            return Task.CompletedTask;
        }

        // Extract is the derived processor's hook. A null result is logged as a warning and
        // dropped, leaving every stored resource unchanged.
        var data = Extract(message);
        if (data == null)
        {
            _logger.LogWarning("Received {DisplayName} message with null payload", DisplayName);
            return Task.CompletedTask;
        }

        // The initial-collection marker carries no resource. It sets the flag and returns before a
        // key is built, so its other fields are never read, and nothing in this class resets the
        // flag.
        if (data.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        // Delete is checked before CreateResource, so a deleted view is never evaluated and only
        // its key fields are used.
        if (data.Delete)
        {
            RemoveResource(data);
            return Task.CompletedTask;
        }

        // The snapshot is built before the store is consulted. For ReusePriorState the evaluation
        // therefore still runs to supply categories and description, and AddOrUpdate later
        // overwrites its status with the stored one.
        var resource = CreateResource(data);
        var key = KeyFor(data);
        var keepPriorState = data.Outcome == CollectorOutcome.ReusePriorState;

        // AddOrUpdate returns the incoming instance in both of its branches, so the log lines
        // below show the status after any prior state was copied in.
        var stored = AddOrUpdate(resource, key, keepPriorState);

        if (keepPriorState)
        {
            _logger.LogDebug("Kept the prior state of {DisplayName} {Resource} ({Category}) => {StatusCode}: {LogText}", DisplayName, key.ToDisplayString(), key.CategoryName, stored.StatusCode, stored.LogText);
        }
        else
        {
            _logger.LogDebug("Evaluated {DisplayName} {Resource} ({Category}) => {StatusCode}: {LogText}", DisplayName, key.ToDisplayString(), key.CategoryName, stored.StatusCode, stored.LogText);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The identity of a view: (<see cref="MonitorType"/>, Application, Name, effective category id) — the persisted key.
    /// </summary>
    private ResourceKey KeyFor(TResult data)
    {
        // Two fallbacks normalize the key: a CategoryId of 0 or below becomes DefaultCategoryId,
        // and an empty Application becomes Name. For example, Name "Orders", Application "" and
        // CategoryId 0 give (MonitorType, "Orders", "Orders", DefaultCategoryId). CreateResource
        // applies the same two rules, so a stored resource always agrees with its key.
        var categoryId = data.CategoryId > 0 ? data.CategoryId : DefaultCategoryId;
        var application = string.IsNullOrEmpty(data.Application) ? data.Name : data.Application;

        return new ResourceKey(MonitorType, application, data.Name, categoryId);
    }

    /// <summary>
    /// Creates the resource snapshot for a message. A recognized <see cref="CollectorOutcome"/> maps
    /// directly to a resource state here; <see cref="CollectorOutcome.Evaluate"/> and
    /// <see cref="CollectorOutcome.ReusePriorState"/> run the type-specific evaluation, which for
    /// <see cref="CollectorOutcome.ReusePriorState"/> only contributes the categories and description.
    /// </summary>
    private Resource CreateResource(TResult data)
    {
        // Every snapshot starts as Ok with an empty LogText, so an outcome or evaluation that sets
        // nothing leaves the view Ok. ApplicationDescription falls back to Description and then to
        // an empty string.
        var resource = new Resource
        {
            Name = data.Name,
            Description = data.Description ?? string.Empty,
            Application = string.IsNullOrEmpty(data.Application) ? data.Name : data.Application,
            ApplicationDescription = data.ApplicationDescription ?? data.Description ?? string.Empty,
            CategoryId = data.CategoryId > 0 ? data.CategoryId : DefaultCategoryId,
            StatusCode = ResourceStatusCodeDto.Ok,
            LogText = string.Empty
        };

        // The outcomes handled by TryApplyOutcome skip ApplyEvaluation entirely.
        if (TryApplyOutcome(resource, data))
        {
            return resource;
        }

        // A throw mid-evaluation leaves no trustworthy status, so the fault state is the resource state.
        try
        {
            // If ApplyEvaluation throws after changing other fields, those changes stay. The catch
            // overwrites only StatusCode and LogText.
            ApplyEvaluation(resource, data);
        }
        catch (Exception exception)
        {
            // The cause line comes from the reason EvaluationErrorText.ReasonOf derives from the
            // exception. No API message is passed on this path.
            _logger.LogError(exception, "Failed to evaluate {DisplayName} {Resource}", DisplayName, resource.Name);

            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = EvaluationErrorLogText(EvaluationErrorText.ReasonOf(exception));
        }

        return resource;
    }

    /// <summary>
    /// The lead-in of the evaluation error text — "this view" by default; derived views may override it.
    /// </summary>
    protected virtual string EvaluationErrorLeadIn => "Failed to evaluate this view";

    /// <summary>
    /// The closing sentence of the evaluation error text; derived views may override it, like the
    /// lead-in.
    /// </summary>
    protected virtual string EvaluationErrorTrailer => "See the agent diagnostics for details.";

    /// <summary>
    /// The evaluation error text for the resource state the view renders; <paramref name="reason"/> is the typed classification that selects the cause line, <paramref name="logApiMessage"/> the verbatim API message a typed app-API failure carries.
    /// </summary>
    protected string EvaluationErrorLogText(FlowSearchFailureReason? reason, string logApiMessage = null)
        => EvaluationErrorText.Compose(EvaluationErrorLeadIn, EvaluationErrorTrailer, reason, logApiMessage);

    /// <summary>
    /// Translates the shared <see cref="CollectorOutcome"/>s into a resource state; returns whether the outcome was handled.
    /// </summary>
    private bool TryApplyOutcome(Resource resource, TResult data)
    {
        // Only three outcomes are handled here. Evaluate, ReusePriorState and any other value fall
        // to default and return false, which sends CreateResource on to ApplyEvaluation. A
        // trigger-gated skip stays Ok, while a configuration whose intervals can never open is a
        // Fault.
        switch (data.Outcome)
        {
            case CollectorOutcome.EvaluationError:
                resource.StatusCode = ResourceStatusCodeDto.ERROR;
                // The collector's typed reason and its verbatim API message are passed through
                // unchanged and composed with the lead-in and the trailer.
                resource.LogText = EvaluationErrorLogText(data.EvaluationErrorReason, data.EvaluationErrorLogApiMessage);
                return true;

            case CollectorOutcome.StartupTriggerSuppressed:
                resource.StatusCode = ResourceStatusCodeDto.Ok;
                resource.LogText = StartupTriggerSuppressedLogText;
                return true;

            case CollectorOutcome.InvalidSettingsSuppressed:
                resource.StatusCode = ResourceStatusCodeDto.ERROR;
                resource.LogText = InvalidSettingsSuppressedLogText;
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Applies the type-specific evaluation onto a resource for <see cref="CollectorOutcome.Evaluate"/> (and, to contribute only the categories and description, for <see cref="CollectorOutcome.ReusePriorState"/>).
    /// </summary>
    protected virtual void ApplyEvaluation(Resource resource, TResult data)
    {
    }

    /// <summary>
    /// Stores the resource under its key and returns the stored instance. For a kept prior state the previous
    /// status is copied onto the incoming snapshot first, so the view stays until a real transition.
    /// </summary>
    private Resource AddOrUpdate(Resource resource, ResourceKey key, bool keepPriorState)
    {
        // On an update, ReusePriorState copies StatusCode, LogText and ErrorCode from the stored
        // instance. Name, descriptions and category still come from the new snapshot.
        if (_resourceByKey.TryGetValue(key, out var existing))
        {
            if (keepPriorState)
            {
                resource.StatusCode = existing.StatusCode;
                resource.LogText = existing.LogText;
                resource.ErrorCode = existing.ErrorCode;
            }

            // The predicate matches the exact instance the dictionary holds, so the collection
            // entry is found by reference rather than by value. The dictionary is then repointed
            // to the new instance so the next update matches it.
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existing));

            _resourceByKey[key] = resource;

            return resource;
        }

        // A new key is added to both stores and logged at Information level, while updates are
        // only logged at Debug level in ProcessAsync.
        Resources.Add(resource);
        _resourceByKey[key] = resource;

        _logger.LogInformation("Added {DisplayName} {Resource}", DisplayName, key.ToDisplayString());

        return resource;
    }

    /// <summary>
    /// Removes a resource: a cheap dictionary lookup by key — the 'Delete' payload is just the key fields.
    /// </summary>
    private void RemoveResource(TResult data)
    {
        var key = KeyFor(data);

        // An unknown key is a silent no-op, so a repeated or unmatched Delete changes nothing.
        if (!_resourceByKey.TryGetValue(key, out var resource))
        {
            return;
        }

        // The state is logged before removal, while the instance is still reachable by its key.
        _logger.LogDebug("Removing {DisplayName} {Resource} ({Category}) → {StatusCode}: {LogText}", DisplayName, key.ToDisplayString(), key.CategoryName, resource.StatusCode, resource.LogText);

        _resourceByKey.TryRemove(key, out _);

        // The instance from the dictionary is removed from the collection too, which keeps the two
        // stores in step.
        Resources.Remove(resource);

        _logger.LogInformation("Removed {DisplayName} {Resource}", DisplayName, key.ToDisplayString());
    }
}
