using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebClientCore.Models;

/// <summary>Article permissions the views test.</summary>
public static class ArticleConstants
{
    /// <summary>Viewing the repository's articles (their badges in tables).</summary>
    public const PermissionObjectTypes ARTICLE_PRIVILEGES = PermissionObjectTypes.Repository_Articles;
}
