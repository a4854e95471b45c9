/*
 * Describes one log agent source with a name, optional description and web link, and activity and
 * deletion flags. LogAgentValueId is a long, unlike the int ids elsewhere. The collections gather
 * what refers to the source: BizTalkLogAgents rows, endpoints and categories, which point back
 * through their nullable LogAgentSourceId, message view memberships through join rows, and log
 * status codes.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogAgentSource
{
    public int LogAgentSourceId { get; set; }

    public long LogAgentValueId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string? WebSite { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<BizTalkLogAgent> BizTalkLogAgents { get; set; } = new List<BizTalkLogAgent>();

    public virtual ICollection<EndPoint> EndPoints { get; set; } = new List<EndPoint>();

    public virtual ICollection<LogAgentCategory> LogAgentCategories { get; set; } = new List<LogAgentCategory>();

    public virtual ICollection<LogAgentSourcesInMessageView> LogAgentSourcesInMessageViews { get; set; } = new List<LogAgentSourcesInMessageView>();

    public virtual ICollection<LogStatusCode> LogStatusCodes { get; set; } = new List<LogStatusCode>();
}
