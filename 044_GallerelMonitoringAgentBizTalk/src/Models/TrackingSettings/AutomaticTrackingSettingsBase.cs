/*
 * Abstract base holding an Enabled switch, a description and a filter list that starts empty.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;

namespace Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings;

public abstract class AutomaticTrackingSettingsBase
{
    public bool Enabled { get; set; }
    public string Description { get; set; }
    public List<BizTalkFilter> Filters { get; set; } = [];
}
