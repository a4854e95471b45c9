/*
 * Describes one send port: its adapter, host, pipelines, filters and service window. It overrides
 * five members of BizTalkArtifactWithLastModified as plain auto-properties. Its service window
 * times are nullable, unlike the receive location's, so their HH:mm strings are null when unset.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using System.Collections.Generic;
using BizTalk;
using Helpers;
using ViewModels;

public class BizTalkSendPort : BizTalkArtifactWithLastModified
{
    /// <summary>
    /// These overrides are plain stored values with no added logic.
    /// </summary>
    public override int PortStatus { get; set; }

    public override int TrackingValue { get; set; }

    public override int? HostId { get; set; }

    public override int AdapterId { get; set; }

    public override bool IsTwoWay { get; set; }

    // Calculated Properties
    public bool ActionEnlistEnabled { get; set; }

    public bool ActionStartEnabled { get; set; }

    public bool ActionStopEnabled { get; set; }

    public bool ActionUnenlistEnabled { get; set; }

    public string Adapter { get; set; }

    public string Address { get; set; }

    /// <summary>
    ///     Name of Applications the send port belongs to
    /// </summary>
    public string ApplicationName { get; set; }

    public string CategoryName { get; set; }

    public bool EnableServiceWindow { get; set; }

    public List<FilterProperty> Filter { get; set; }

    /// <summary>
    /// Filter and Filters are two separate FilterProperty lists. Neither is created here, so both
    /// start null.
    /// </summary>
    public List<FilterProperty> Filters { get; set; }

    /// <summary>
    ///     Transport Handler
    /// </summary>
    public string Handler { get; set; }

    public HostViewModel Host { get; set; }

    public List<HostViewModel> HostInstances { get; set; }

    public int Index { get; set; }

    public bool IsDynamic { get; set; }

    public bool OrderedDelivery { get; set; }

    public List<PropertyObject> Properties { get; set; }

    public BizTalkPipeline ReceivePipeline { get; set; }

    public BizTalkPipeline SendPipeline { get; set; }

    public DateTime? ServiceWindowStartTime { get; set; }

    public DateTime? ServiceWindowStopTime { get; set; }

    public string ServiceWindowStart
    {
        // An unset window start yields null instead of a formatted time; the date part is dropped
        // when a value is present.
        get { return this.ServiceWindowStartTime?.ToString("HH:mm"); }
    }

    public string ServiceWindowStop
    {
        get { return this.ServiceWindowStopTime?.ToString("HH:mm"); }
    }

    public string Status { get; set; }

    public string StatusIcon { get; set; }

    public Tracking TrackingSettings { get; set; }
}
