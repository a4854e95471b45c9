/*
 * Input and output records for creating and updating document profiles. Each member carries a
 * System.ComponentModel Description. The property: target puts that Description on the generated
 * property rather than on the constructor parameter. Optional members are nullable with a null
 * default, so a caller can leave a value out. The descriptions define what an omitted value means,
 * such as keeping the current value or deriving it.
 */
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

/// <summary>
/// Only Kind and Name are required. A null PartId versus an id separates creating a part from
/// updating one. IsMainBody and IsRequired are nullable bools, so an omitted flag stays
/// distinguishable from an explicit false.
/// </summary>
public record DocumentProfilePartInput(
    [property: Description("Id of an existing part (from get_document_profile) to update in place; omit to create a new part")]
    int? PartId,

    [property: Description("'content' (text written per article), 'snippet' (a shared Snippet) or 'generated' (written by a generator such as BizTalk, read-only for users)")]
    string Kind,

    [property: Description("Part name; an article's content sections are addressed by it")]
    string Name,

    [property: Description("Slug of the Snippet; snippet parts only")]
    string? Snippet = null,

    [property: Description("true marks this content part as the Main Body. Without any flag the current Main Body stays when it is still in the list; otherwise the first content part becomes the Main Body. To change the Main Body, set true on the new one")]
    bool? IsMainBody = null,

    [property: Description("A required content part left empty is an EmptyRequiredPart health finding, never a refused save")]
    bool? IsRequired = null,

    [property: Description("Generated parts: the Section Key the generator fills, for example 'biztalk-flow-diagram' (see list of known keys in the Web API GeneratedSections); unique within the profile")]
    string? SectionKey = null);

// Returns the saved profile plus warnings about ignored input.
public record DocumentProfileSaveResultDto(DocumentProfileDto Profile, IReadOnlyList<string> Warnings);

/// <summary>
/// Parts and TagIds default to null, so a create call may pass only Title. The part record has no
/// sort field, so list order alone carries position.
/// </summary>
public record CreateDocumentProfileRequestDto(
    [property: Description("Title of the profile")]
    string Title,

    [property: Description("URL-friendly key, normalised by the server; must contain a letter or digit; derived from the title when omitted")]
    string? Slug = null,

    [property: Description("Ids of article tags from list_article_tags")]
    IReadOnlyList<int>? TagIds = null,

    [property: Description("The ordered part list; array order is the sort order. Two content parts are never adjacent")]
    IReadOnlyList<DocumentProfilePartInput>? Parts = null);

/// <summary>
/// Slug selects the existing profile, while NewSlug renames it. This record carries no part list,
/// only the title, slug and tags.
/// </summary>
public record UpdateDocumentProfileRequestDto(
    [property: Description("Slug of the profile to update")]
    string Slug,

    [property: Description("New title; omit to keep")]
    string? Title = null,

    [property: Description("Renames the slug (URL-friendly key, normalised by the server; must contain a letter or digit); omit to keep")]
    string? NewSlug = null,

    [property: Description("Ids of article tags from list_article_tags; replaces all tags when given, omit to keep")]
    IReadOnlyList<int>? TagIds = null);
