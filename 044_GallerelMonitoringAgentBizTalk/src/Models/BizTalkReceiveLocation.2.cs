/*
 * Describes one receive location: its adapter, host, pipelines, port pipeline configuration,
 * schedule and service window. Schedule and window times are stored as DateTime values. They are
 * read through string properties: ISO and readable UTC text from the ToIsoUtc and ToReadableUtc
 * helpers, and HH:mm text for the window.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using System.Collections.Generic;
using Helpers;
using ViewModels;

public class BizTalkReceiveLocation : BizTalkArtifactWithLastModified
{
    public string Adapter { get; set; }

    public string Address { get; set; }

    /// <summary>
    ///     Name of Applications the receive location belongs to
    /// </summary>
    public string ApplicationName { get; set; }

    public string CategoryName { get; set; }
    /// <summary>
    /// Disabled and Enabled are set independently; nothing here keeps them opposite.
    /// </summary>
    public bool Disabled { get; set; }

    public bool Enabled { get; set; }

    public bool EnableServiceWindow { get; set; }

    public HostViewModel Host { get; set; }

    public List<HostViewModel> HostInstances { get; set; }

    /// <summary>
    ///     Transport Handler
    /// </summary>
    public string Handler { get; set; }

    /// <summary>
    ///     Order in Rule Evaluation (Appcontext)
    /// </summary>
    public int Index { get; set; }

    public List<PropertyObject> Properties { get; set; }

    public BizTalkPipeline ReceivePipeline { get; set; }

    /// <summary>
    ///     Name of the Receive Port the Receive Location is bound to.
    /// </summary>
    public string ReceivePortName { get; set; }

    public List<PropertyObject> ReceivePortReceivePipelineDataConfig { get; set; }
    /// <summary>
    /// Each Available flag is set separately from its list, and nothing ties it to that list being
    /// non-null or non-empty.
    /// </summary>
    public bool ReceivePortReceivePipelineDataConfigAvailable { get; set; }

    public List<PropertyObject> ReceivePortSendPipelineDataConfig { get; set; }

    public bool ReceivePortSendPipelineDataConfigAvailable { get; set; }
    /// <summary>
    /// ScheduleStart and ScheduleStop are not nullable, so an unset value is DateTime.MinValue and
    /// still formats to text. The paired Enabled flags are not consulted by the formatting
    /// properties.
    /// </summary>
    public DateTime ScheduleStart { get; set; }
    public bool ScheduleStartEnabled { get; set; }
    public DateTime ScheduleStop { get; set; }
    public bool ScheduleStopEnabled { get; set; }

    public string ScheduleStartTime
    {
        get { return this.ScheduleStart.ToIsoUtc(); }
    }

    public string ScheduleStartTimeUTC
    {
        get { return this.ScheduleStart.ToReadableUtc(); }
    }

    public string ScheduleStopTime
    {
        get { return this.ScheduleStop.ToIsoUtc(); }
    }

    public string ScheduleStopTimeUTC
    {
        get { return this.ScheduleStop.ToReadableUtc(); }
    }

    public BizTalkPipeline SendPipeline { get; set; }

    public DateTime ServiceWindowStartTime { get; set; }
    public DateTime ServiceWindowStopTime { get; set; }

    public string ServiceWindowStart
    {
        // Keeps only hour and minute on a 24-hour clock, e.g. 14:05:30 on any date gives "14:05".
        // The date part and the Kind are ignored.
        get { return this.ServiceWindowStartTime.ToString("HH:mm"); }
    }

    public string ServiceWindowStop
    {
        get { return this.ServiceWindowStopTime.ToString("HH:mm"); }
    }

    public string Status { get; set; }

    public string StatusIcon { get; set; }

    public Tracking TrackingSettings { get; set; }
}
