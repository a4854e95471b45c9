using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Monitored resource row of the ResourceSet table, with the settings that match it to monitor views.
/// </summary>
public class MonitorResource
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int? MessageViewId { get; set; }

    public bool Deleted { get; set; }

    public int Status { get; set; }

    public int? PreviousStatus { get; set; }

    public int ErrorCode { get; set; }

    public string LogText { get; set; } = null!;

    public string MonitorState { get; set; } = null!;

    public virtual ICollection<MatchSetting> MatchSettings { get; set; } = new List<MatchSetting>();
}
