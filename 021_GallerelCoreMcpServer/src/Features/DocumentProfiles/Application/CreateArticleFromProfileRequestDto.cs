using System.Collections.Generic;
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// One element of the contentParts input array, addressed by part name.
/// </summary>
/// <param name="Part">Name of a content part of the article's profile.</param>
/// <param name="Content">The section's text.</param>
public record ContentPartInput(
    [Description("Name of a content part of the article's profile")] string Part,
    [Description("The section's text")] string Content);

/// <summary>
/// One element of the danglingResolutions input array — how to resolve a dangling
/// content part of the article.
/// </summary>
/// <param name="Part">Name of the dangling content part, as get_article_composition lists it.</param>
/// <param name="Action">'delete' or 'move'.</param>
/// <param name="TargetPart">For 'move': the content part to move the text into; the Main Body when the article has no profile.</param>
/// <param name="Placement">For 'move': 'append' (default) or 'prepend'.</param>
public record DanglingResolutionInput(
    [Description("Name of the dangling content part, as get_article_composition lists it")] string Part,
    [Description("'delete' or 'move'")] string Action,
    [Description("For 'move': the content part to move the text into; the Main Body when the article has no profile")] string? TargetPart = null,
    [Description("For 'move': 'append' (default) or 'prepend'")] string? Placement = null);

/// <summary>
/// Request body of create_article_from_profile.
/// </summary>
/// <param name="Title">Title; a title already in use is refused.</param>
/// <param name="ProfileSlug">Slug of the Document Profile to compose from (list_document_profiles).</param>
/// <param name="Slug">URL-friendly key, normalised by the server; derived from the title when omitted.</param>
/// <param name="MainBody">Text of the Main Body part.</param>
/// <param name="ContentParts">Text per content part, addressed by part name.</param>
/// <param name="TagIds">Ids of article tags from list_article_tags.</param>
/// <param name="ResourceIds">Ids of Resources to link the article to.</param>
/// <param name="TemplateSlug">Slug of a Template to start the main body from (recommend_templates).</param>
/// <param name="Variables">Values for the Template's {{ name }} placeholders, as name: value; unfilled ones are reported in the warnings.</param>
public record CreateArticleFromProfileRequestDto(
    [Description("Title; a title already in use is refused")] string Title,
    [Description("Slug of the Document Profile to compose from (list_document_profiles)")] string ProfileSlug,
    [Description("URL-friendly key, normalised by the server; must contain a letter or digit; derived from the title when omitted")] string? Slug = null,
    [Description("Text of the Main Body part")] string? MainBody = null,
    [Description("Text per content part, addressed by part name")] IReadOnlyList<ContentPartInput>? ContentParts = null,
    [Description("Ids of article tags from list_article_tags")] IReadOnlyList<int>? TagIds = null,
    [Description("Ids of Resources to link the article to")] IReadOnlyList<int>? ResourceIds = null,
    [Description("Slug of a Template to start the main body from (recommend_templates)")] string? TemplateSlug = null,
    [Description("Values for the Template's {{ name }} placeholders, as name: value; unfilled ones are reported in warnings")] IReadOnlyDictionary<string, string>? Variables = null);

/// <summary>
/// Result of create_article_from_profile: the article's composition plus warnings.
/// </summary>
public record CreateArticleFromProfileResultDto(
    ArticleCompositionDto Article,
    IReadOnlyList<string> Warnings);
