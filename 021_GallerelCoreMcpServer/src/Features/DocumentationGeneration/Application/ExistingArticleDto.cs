namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;

/// <summary>
/// Slug + title of an article stored in the Gallerel Knowledge System.
/// Used to build the prompt's "existing slugs" list and the id-resolver vocabulary.
/// </summary>
/// <param name="Slug">Stable article slug (kebab-case).</param>
/// <param name="Title">Human-readable article title (e.g. <c>Message Boxes (Database)</c>).</param>
/// <param name="ProfileSlug">Identifier of the profile that owns this article. May be empty for synthetic/test rows.</param>
public record ExistingArticleDto(string Slug, string Title, string ProfileSlug);
