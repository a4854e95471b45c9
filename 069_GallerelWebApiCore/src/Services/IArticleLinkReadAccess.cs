using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;

using Microsoft.AspNetCore.Http;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Answers, for the current user, whether a repository entity linked from an article
/// may be read and which of an article's links may be shown.
/// </summary>
public interface IArticleLinkReadAccess
{
    /// <summary>
    /// May the calling user read entities of this kind?
    /// </summary>
    bool MayRead(ArticleLinkEntityType kind);

    /// <summary>
    /// May the calling user open this link?
    /// </summary>
    bool MayRead(RepositoryEntityInArticle link);

    /// <summary>
    /// Why a clone cannot be performed, or null when it can.
    /// </summary>
    /// <param name="articleId">The article to clone.</param>
    /// <returns>The refusal, already worded for the caller, or null when the clone may proceed.</returns>
    Task<string?> WhyCloneIsRefusedAsync(int articleId);

    /// <summary>
    /// How much of an article's links the current caller may be shown.
    /// </summary>
    ArticleLinkVisibility Visibility();

    /// <summary>Whether the current caller is shown every link.</summary>
    bool SeesEveryLink { get; }

    /// <summary>
    /// Whether the current caller may read one entity by (kind, id).
    /// </summary>
    bool MayReadEntity(ArticleLinkEntityType kind, int entityId);

    /// <summary>
    /// The subset of the given links whose targets the caller may read.
    /// </summary>
    /// <param name="links">The collected links.</param>
    /// <returns>The readable subset.</returns>
    Task<List<RepositoryEntityInArticle>> KeepReadableAsync(IEnumerable<RepositoryEntityInArticle> links);
}
