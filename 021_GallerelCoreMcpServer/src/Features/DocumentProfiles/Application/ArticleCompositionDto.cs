using System.Collections.Generic;
namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// An article's composition as get_article_composition and create_article_from_profile
/// return it.
/// </summary>
/// <param name="Id">Article id.</param>
/// <param name="Slug">URL-friendly key.</param>
/// <param name="Title">Display title.</param>
/// <param name="ProfileSlug">Slug of the profile the article is composed from; null until assigned.</param>
/// <param name="ProfileTitle">Title of that profile; null until assigned.</param>
/// <param name="MainBody">Main Body of the article.</param>
/// <param name="Parts">Content parts of the article's composition.</param>
/// <param name="Dangling">Dangling content parts of the article.</param>
/// <param name="EmptyRequiredParts">Required parts currently without text.</param>
public record ArticleCompositionDto(
    int Id,
    string Slug,
    string Title,
    string? ProfileSlug,
    string? ProfileTitle,
    string MainBody,
    IReadOnlyList<ArticleCompositionPartDto> Parts,
    IReadOnlyList<ArticleDanglingPartDto> Dangling,
    IReadOnlyList<string> EmptyRequiredParts);
