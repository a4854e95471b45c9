/*
 * Links an Application to an Article by their int ids and records only who created the link and
 * when. Both navigations are null until assigned.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ApplicationsInArticle
{
    public int ArticleId { get; set; }

    public int ApplicationId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public virtual Application Application { get; set; } = null!;

    public virtual Article Article { get; set; } = null!;
}
