/*
 * Describes a custom field type: an optional plugin Guid, name, description, web site and
 * settings, a required settings schema and version string, a deleted flag, audit fields, a
 * byte-array Timestamp and the CustomFields that use it. The plugin Guid is nullable here, unlike
 * the one on Alarm.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CustomFieldType
{
    public int CustomFieldTypeId { get; set; }

    public Guid? PluginGUID { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public string? Settings { get; set; }

    public string SettingsSchema { get; set; } = null!;

    public string Version { get; set; } = null!;

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<CustomField> CustomFields { get; set; } = new List<CustomField>();
}
