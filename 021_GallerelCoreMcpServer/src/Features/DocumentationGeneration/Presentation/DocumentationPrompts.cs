using System.ComponentModel;
using Microsoft.Extensions.AI;
using Microsoft.AspNetCore.Authorization;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Presentation;

/// <summary>
/// Prompt templates for documenting a Resource or a C4 node. A prompt does not call anything;
/// it produces the instruction a client fulfills by calling the context tool and then saving
/// the finished text through the article tools, so a person supplies the inputs and reviews
/// the run instead of inventing locator or profile arguments.
/// </summary>
/// <remarks>
/// Policy.Repository.Read, matching the context tool: the access check that gates the authoring
/// tools the prompt names runs again when a client invokes them, not when the prompt is written
/// out, so the prompt itself carries the read floor.
/// </remarks>
[Authorize(Policy = "Policy.Repository.Read")]
[McpServerPromptType]
public sealed class DocumentationPrompts
{
    /// <summary>
    /// This is spliced inside the brackets of the requiredTools JSON arrays, so every entry must
    /// stay a quoted name and the list must not end in a comma. The C4 prompt appends one more name
    /// after it.
    /// </summary>
    private const string ArticleFlowTools =
        "\"get_documentation_context\", \"get_article_by_slug\", \"get_article_composition\", " +
        "\"create_article_from_profile\", \"create_article\", \"update_article_content_parts\", \"update_article\"";

    private const string DefaultAudience = "operations";
    private const string DefaultLanguage = "en";

    /// <summary>
    /// The constructor is private and every prompt is static, so this class is never built to serve
    /// a prompt.
    /// </summary>
    private DocumentationPrompts()
    {
    }

    /// <summary>
    /// Write or update the documentation of a Resource: gather its context, compose an article
    /// from the recommended profile, and save it linked to the Resource.
    /// </summary>
    [McpServerPrompt(Name = "document-resource", Title = "Document a Resource")]
    [McpMeta("com.gallerel/requiredTools", JsonValue = $"[{ArticleFlowTools}]")]
    [Description("Write or update the documentation of a Resource: gather its context, compose an " +
                 "article from the recommended profile, save it linked to the Resource.")]
    public static IEnumerable<ChatMessage> DocumentResource(
        [Description("The Resource id")] int resourceId,
        [Description("Who reads it: operations (default), developers, business; any other value falls back to operations")] string? audience = null,
        [Description("Language of the text, as a BCP 47 code (default en; a malformed code falls back to en)")] string? language = null)
    {
        // The method yields, so nothing, including input normalising, runs until the caller
        // enumerates the sequence.
        yield return new ChatMessage(ChatRole.User, Build(
            contextCall: $"get_documentation_context with resourceId {resourceId}",
            what: "resource",
            audience: audience,
            language: language,
            macroRule: "Use {{ resource.name }}, {{ resource.state }}, {{ resource.category }}, {{ resource.application }} " +
                       "and the other resource.* macros wherever the text would otherwise hard-code a live value.",
            saveRule: $"Save it with create_article_from_profile, passing resourceIds [{resourceId}] so " +
                      "the article is linked to the Resource; when no profile is recommended, use " +
                      $"create_article with the same resourceIds."));
    }

    /// <summary>
    /// Write or update the documentation of a C4 node: gather its context (bound entity,
    /// connectors), compose an article from the recommended profile, save it and link it to
    /// the node.
    /// </summary>
    [McpServerPrompt(Name = "document-c4-node", Title = "Document a C4 node")]
    [McpMeta("com.gallerel/requiredTools", JsonValue =
        $"[{ArticleFlowTools}, \"c4_link_article_to_node\"]")]
    [Description("Write or update the documentation of a C4 diagram node: gather its context " +
                 "(bound entity, connectors), compose an article from the recommended profile, save it " +
                 "and link it to the node.")]
    public static IEnumerable<ChatMessage> DocumentC4Node(
        [Description("The C4 diagram id")] int diagramId,
        [Description("The node id within that diagram")] int nodeId,
        [Description("Who reads it: operations (default), developers, business; any other value falls back to operations")] string? audience = null,
        [Description("Language of the text, as a BCP 47 code (default en; a malformed code falls back to en)")] string? language = null)
    {
        // Unlike the Resource flow, the link is made with a separate call after saving, because
        // the save tools take no node locator here.
        yield return new ChatMessage(ChatRole.User, Build(
            contextCall: $"get_documentation_context with c4DiagramId {diagramId} and c4NodeId {nodeId}",
            what: "C4 node",
            audience: audience,
            language: language,
            macroRule: "Use {{ node.name }}, {{ node.entity.name }}, {{ node.entity.type }}, " +
                       "{{ node.componenttype }}, {{ node.technology }} and the other node.* macros wherever the " +
                       "text would otherwise hard-code a live value.",
            saveRule: $"Save it with create_article_from_profile (or create_article when no profile is " +
                      $"recommended), then call c4_link_article_to_node with diagramId {diagramId}, " +
                      $"nodeId {nodeId} and the new slug."));
    }

    /// <summary>
    /// Assembles the prompt body as one readable instruction so the two prompts differ only in
    /// what they gather context for and how the result is linked.
    /// </summary>
    private static string Build(
        string contextCall,
        string what,
        string? audience,
        string? language,
        string macroRule,
        string saveRule)
    {
        // Both inputs are normalised before they go into the text, so raw caller strings never
        // reach the instruction.
        var audienceWord = NormalizeAudience(audience);
        var languageWord = NormalizeLanguage(language);

        // Lines are separated with CRLF. Steps 5 and 6 are the only ones that differ between the
        // two prompts. Step 2 has the client stop and ask before overwriting an existing article.
        return $"Document this {what} for Gallerel users.\r\n\r\n" +
               $"1. Call {contextCall}. Do not write anything before it returns.\r\n" +
               $"2. If the context lists existing articles, summarise them in one line each and ask me " +
               $"whether to update one of them (update_article_content_parts or update_article) or create " +
               $"another. Stop and wait for my answer; never overwrite silently.\r\n" +
               $"3. Write for the \"{audienceWord}\" audience in language \"{languageWord}\". Use the " +
               $"recommended document profile's part names as the section headings, in that order; give " +
               $"every required part real content.\r\n" +
               $"4. Cite only what the tools returned: the entity's facts, its relations and the " +
               $"recommended snippets (include a snippet by its slug token instead of copying its text). " +
               $"Never invent names, states, addresses or numbers.\r\n" +
               $"5. {macroRule}\r\n" +
               $"6. {saveRule}\r\n" +
               $"7. Finish with the new article's slug and a one-line summary of what it covers.";
    }

    /// <summary>
    /// Order matters only for FirstOrDefault, and the entries are distinct, so at most one can
    /// match.
    /// </summary>
    private static readonly string[] Audiences = ["operations", "developers", "business"];

    /// <summary>
    /// Folds the audience to one of the three known words; anything else falls back to
    /// operations.
    /// </summary>
    public static string NormalizeAudience(string? audience)
    {
        // Null, empty and whitespace all trim to empty, match nothing and fall back to operations.
        // A match returns the known spelling, so "DEVELOPERS" becomes "developers".
        var trimmed = (audience ?? string.Empty).Trim();

        return Audiences.FirstOrDefault(
                   known => string.Equals(known, trimmed, StringComparison.OrdinalIgnoreCase))
               ?? DefaultAudience;
    }

    /// <summary>
    /// Letters, digits and hyphens up to thirty-five characters covers a BCP 47 primary tag
    /// with its extensions; anything malformed falls back to English so a typo does not stop
    /// the prompt from producing text at all.
    /// </summary>
    public static string NormalizeLanguage(string? language)
    {
        var trimmed = (language ?? string.Empty).Trim();

        // Only shape is checked, not whether the tag exists, so "xx-yy" passes through as given. A
        // 36-character string, or one containing an underscore such as "en_US", falls back to en.
        var looksLikeACode =
            trimmed.Length is > 0 and <= 35 &&
            trimmed.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');

        // The trimmed text is returned with its original casing kept.
        return looksLikeACode ? trimmed : DefaultLanguage;
    }
}
