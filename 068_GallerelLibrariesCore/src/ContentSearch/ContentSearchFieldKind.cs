namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Kinds of article fields.
/// </summary>
public enum ContentSearchFieldKind
{
    /// <summary>The article title.</summary>
    Title,

    /// <summary>The article slug (URL path).</summary>
    Slug,

    /// <summary>The article body content (authored markdown).</summary>
    Body,

    /// <summary>An article section heading.</summary>
    Section,

    /// <summary>A part definition heading of a multipart article.</summary>
    PartDefinition,

    /// <summary>An article tag.</summary>
    Tag,

    /// <summary>A metadata value (group name, article suffix) or a literal name of the metadata source.</summary>
    Metadata,

    /// <summary>
    /// The profile <c>description:</c> field of the diataxis frontmatter. Profile fields live only in the frontmatter, which
    /// the person does not edit and the run overwrites wholesale, so the text is a literal of the source and nothing typed
    /// by the person can match on this kind.
    /// </summary>
    Description,
}
