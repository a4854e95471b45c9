/*
 * Describes one column that can be shown for messages. DisplayFieldType is an integer kind, and
 * the nullable ids point at where the shown value comes from: a search field, event detail, event
 * comment, repository, resource detail or resource dynamic value. Each id has a matching nullable
 * navigation property, so any of them may be absent. The join collections place the same field
 * into display field configurations, log views and log view groupings, and into customised message
 * view columns.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class DisplayField
{
    public int DisplayFieldId { get; set; }

    public int DisplayFieldType { get; set; }

    public int? SearchFieldId { get; set; }

    public int? EventDetailId { get; set; }

    public int? EventCommentId { get; set; }

    public int? RepositoryId { get; set; }

    public int? ResourceDetailId { get; set; }

    public int? ResourceDynamicValueId { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<CustomizedColumnsInMessageView> CustomizedColumnsInMessageViews { get; set; } = new List<CustomizedColumnsInMessageView>();

    public virtual EventComment? EventComment { get; set; }

    public virtual EventDetail? EventDetail { get; set; }

    public virtual ICollection<DisplayFieldsInDisplayFieldConfiguration> DisplayFieldsInDisplayFieldConfigurations { get; set; } = new List<DisplayFieldsInDisplayFieldConfiguration>();

    public virtual ICollection<DisplayFieldsInLogView> DisplayFieldsInLogViews { get; set; } = new List<DisplayFieldsInLogView>();

    public virtual ICollection<LogViewsGroupByDisplayField> LogViewsGroupByDisplayFields { get; set; } = new List<LogViewsGroupByDisplayField>();

    public virtual Repository? Repository { get; set; }

    public virtual ResourceDetail? ResourceDetail { get; set; }

    public virtual ResourceDynamicValue? ResourceDynamicValue { get; set; }

    public virtual SearchField? SearchField { get; set; }
}
