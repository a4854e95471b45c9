/*
 * Holds settings for one-way and two-way receive and send ports, each created with Enabled false,
 * plus a DisableOrchestrationTracking switch that defaults to false.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings;

public class Tracking
{
    public OneWayReceivePorts OneWayReceivePorts { get; set; } = new() { Enabled = false };
    public TwoWayReceivePorts TwoWayReceivePorts { get; set; } = new() { Enabled = false };
    public OneWaySendPorts OneWaySendPorts { get; set; } = new() { Enabled = false };
    public TwoWaySendPorts TwoWaySendPorts { get; set; } = new() { Enabled = false };

    public bool DisableOrchestrationTracking { get; set; }
}
