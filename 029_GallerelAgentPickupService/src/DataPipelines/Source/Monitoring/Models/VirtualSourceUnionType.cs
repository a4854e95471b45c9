/*
 * Pairs the agent settings with a resource status code; the settings start null until assigned.
 */
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.PickupService.DataPipelines.Source.Monitoring.Models;

public class VirtualSourceUnionType
{
    public AgentSettingsModel AgentSettingsModel { get; set; } = default!;
    public ResourceStatusCodeDto StatusCode { get; set; }
}
