/*
 * Holds one alarm definition: a plugin Guid, descriptive text, settings and their schemas as
 * strings, an optional stylesheet, a soft-delete flag and audit fields. It also holds the
 * AlarmsInMessageView rows that attach it to message views.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Alarm
{
    public int AlarmId { get; set; }

    public Guid PluginGUID { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public bool IsDeleted { get; set; }

    /// <summary>
    /// This nullable id pairs with the nullable Stylesheet navigation. Both are plain
    /// auto-properties, so setting one does not update the other.
    /// </summary>
    public int? StylesheetId { get; set; }

    public string? Settings { get; set; }

    public string? SettingsSchema { get; set; }

    public string? SpecificOptionsSchema { get; set; }

    public string? SpecificOptions { get; set; }

    public bool UsingStylesheet { get; set; }

    public string? Version { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViews { get; set; } = new List<AlarmsInMessageView>();

    public virtual Stylesheet? Stylesheet { get; set; }
}
