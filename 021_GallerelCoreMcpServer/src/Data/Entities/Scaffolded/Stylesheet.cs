using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Stylesheet that alarms use to render their messages.
/// </summary>
public class Stylesheet
{
    public int StylesheetId { get; set; }

    public virtual ICollection<Alarm> Alarms { get; set; } = new List<Alarm>();

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViews { get; set; } = new List<AlarmsInMessageView>();
}
