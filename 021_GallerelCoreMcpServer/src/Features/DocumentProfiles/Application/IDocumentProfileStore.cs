using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// MCP-DEV-018 store contract for document-profile tools. Extends the MCP-DEV-017
/// <see cref="IArticleWriteStore"/> (TryGetBySlug + AddArticleAggregateParts for
/// HEAD classification and Draft save) with the profile-specific reads/writes:
/// list, read by id, profile part set save, and the composition read (profile +
/// ordered Draft-or-Published content parts).
/// </summary>
/// <remarks>
/// Exists so the tool service is unit-testable without the generic
/// <c>IArticleConfigurationService</c> (which cannot be stubbed alongside the
/// MCP-DEV-014 semantic-search factory constructor).
/// </remarks>
public interface IDocumentProfileStore : IArticleWriteStore
{
    /// <summary>Reads one article by id regardless of its profile flag, or <c>null</c>.</summary>
    Article GetById(int articleId);

    /// <summary>Lists document profiles (DocumentProfile=true), optionally filtered, with HEAD parts.</summary>
    Task<IReadOnlyList<DocumentProfileSummaryDto>> ListProfilesAsync(string? search, CancellationToken ct);

    /// <summary>Existing part rows of a profile article (PostId, PartId, State, IsActive).</summary>
    List<DocumentProfilePart> GetParts(int profileId);

    /// <summary>
    /// Idempotent stage-and-publish reconciliation of the profile's part set
    /// (CMS API <c>AddDocumentProfileArticle</c> phase 2, without the profile-field write).
    /// </summary>
    List<DocumentProfilePart> SaveParts(
        int profileId,
        List<DocumentProfilePartSaveItem> items,
        Guid correlationId);

    /// <summary>
    /// Composition read: the profile article with its parts and, per part, the
    /// current Draft row if one exists else the Published row (state/effective source fields).
    /// Null when the id is unknown or the article is not a document profile.
    /// </summary>
    DocumentProfileComposite? Compose(int articleId);

    /// <summary>
    /// Composition read for a specific target profile.
    /// When targetProfileId is null, uses the article's existing DocumentProfileId.
    /// </summary>
    DocumentProfileComposite? Preview(int articleId, int? targetProfileId);

    /// <summary>Atomically save/replace an article's legacy content parts with profile and field metadata.</summary>
    DocumentProfileComposite? SaveComposite(
        int articleId,
        DocumentProfileCompositeSaveRequest request,
        Guid correlationId);

    /// <summary>
    /// Create a profile-defined article: the profile's assigned HEAD parts
    /// become the article's content parts (Draft state, sequential PostIds),
    /// the article is bound to the profile, and content is written atomically
    /// via the <c>AddArticleAggregate</c> stored procedure (MCP-DEV-020).
    /// </summary>
    Article CreateArticleFromProfile(
        Article article,
        List<DocumentProfileContentPartSave> contentParts,
        Guid correlationId);

    /// <summary>
    /// Create a DOCUMENT PROFILE TYPE (the type definition itself — a reusable
    /// section structure), THEN saves the supplied profile parts via the existing
    /// <see cref="SaveParts"/> primitive.
    /// </summary>
    /// <remarks>
    /// Returns the persisted profile article (DocumentProfile flag = true).
    /// </remarks>
    Article CreateDocumentProfile(
        Article                              profile,
        List<DocumentProfilePartSaveItem>    items,
        Guid                                 correlationId);
}
