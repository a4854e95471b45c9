/*
 * Describes an application with a name, an optional description and web site, a required Source
 * link and audit fields. Its collections hold its article, message-view and resource-dynamic-value
 * links and its resources.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Application
{
    public int ApplicationId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public int SourceId { get; set; }

    /// <summary>
    /// This is a nullable bool, so it holds true, false or null, unlike the plain bool IsDeleted on
    /// Alarm.
    /// </summary>
    public bool? IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    /// <summary>
    /// Each collection starts as an empty List, so it is never null on a new instance.
    /// </summary>
    public virtual ICollection<ApplicationsInArticle> ApplicationsInArticles { get; set; } = new List<ApplicationsInArticle>();

    public virtual ICollection<ApplicationsInMessageView> ApplicationsInMessageViews { get; set; } = new List<ApplicationsInMessageView>();

    public virtual ICollection<ApplicationsInResourceDynamicValue> ApplicationsInResourceDynamicValues { get; set; } = new List<ApplicationsInResourceDynamicValue>();

    public virtual ICollection<Resource> Resources { get; set; } = new List<Resource>();

    public virtual Source Source { get; set; } = null!;
}
