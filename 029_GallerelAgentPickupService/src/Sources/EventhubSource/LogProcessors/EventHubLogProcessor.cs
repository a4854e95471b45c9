/*
 * Binds the shared LogProcessorBase pipeline to Event Hub sources: the selector hands the base
 * class the EventHubs list from the monitored settings, and HandledType reports
 * SourceType.EventHub, which is how messages of that kind are matched to this processor.
 */
#region

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Config;
using Gallerel.Agent.PickupService.Sources.Base;

#endregion

namespace Gallerel.Agent.PickupService.Sources.EventHubSource.LogProcessors;

/// <summary>
/// EventHubLogProcessor class, Process incoming events from Azure Event Hub.
/// </summary>
public partial class EventHubLogProcessor(
    ILogger<EventHubLogProcessor> logger,
    IOptionsMonitor<SettingsModel> settings,
    Gallerel.Agent.PickupService.Infrastructure.Services.LogEventValidationService validator)
    : LogProcessorBase<AzureEventHubSourceConfiguration>(
        logger: logger,
        settings: settings,
        configurationSelector: m => m.EventHubs,
        validator)
{
    public override SourceType HandledType => SourceType.EventHub;
}
