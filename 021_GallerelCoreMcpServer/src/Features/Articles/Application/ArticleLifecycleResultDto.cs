namespace Gallerel.Core.McpServer.Features.Articles.Application;

/// <summary>
/// The outcome of deleting or restoring one document. Carries the document's identity and post-action state, plus any advisory warnings, so a
/// delete reports what else references the document.
/// </summary>
/// <param name="Id">The original document id.</param>
/// <param name="Slug">The document's slug.</param>
/// <param name="Title">The document's post-action title.</param>
/// <param name="DocumentType">The document type (1 Snippet, 2 Template, 3 Document Profile).</param>
/// <param name="Deleted">True when the action deleted the document; false when it restored it.</param>
/// <param name="Warnings">Advisory, non-blocking notes, such as other documents that reference the one just deleted.</param>
public record ArticleLifecycleResultDto(
    int Id,
    string Slug,
    string Title,
    byte DocumentType,
    bool Deleted,
    IReadOnlyList<string> Warnings);
