using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.AI;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// One finished tool completion: the tool name, the id of an article the tool created, and
/// the capped result text.
/// </summary>
public sealed record ToolCompletion(string Tool, int? ArticleId, string Result)
{
    /// <summary>
    /// The result text is capped at 8,000 characters.
    /// </summary>
    public const int MaxResultLength = 8_000;
    public const string CreateArticleFromProfileTool = "create_article_from_profile";
    public const string CreateArticleTool = "create_article";

    /// <summary>
    /// An error result never yields an article id, even when its payload looks like a created
    /// article.
    /// </summary>
    public static ToolCompletion From(string tool, object rawResult)
    {
        var (text, payload, isError) = Read(rawResult);
        return new ToolCompletion(tool, isError ? null : ArticleIdOf(tool, payload), Cap(text));
    }

    /// <summary>
    /// Reads the shapes a tool result can hold, in order: nothing, a string, a text content,
    /// an AIContent collection, an MCP <see cref="CallToolResult"/>, a JSON element (an object
    /// with a <c>content</c> array is read as a call result when it deserializes as one), and
    /// any other value, which is serialized.
    /// </summary>
    private static Answer Read(object? rawResult) => rawResult switch
    {
        null => new Answer("", "", false),
        string s => new Answer(s, s, false),
        TextContent content => new Answer(content.Text, content.Text, false),
        IEnumerable<AIContent> parts => Join(parts),
        CallToolResult result => Read(result),
        JsonElement { ValueKind: JsonValueKind.String } element => TextAnswer(element.GetString() ?? ""),
        JsonElement { ValueKind: JsonValueKind.Object } element =>
            element.TryGetProperty("content", out var content) && content.ValueKind == JsonValueKind.Array &&
            ToolResultOf(element) is { } call
                ? Read(call)
                : TextAnswer(element.GetRawText()),
        JsonElement element => TextAnswer(element.GetRawText()),
        _ => TextAnswer(Serialize(rawResult)),
    };

    /// <summary>
    /// Deserializes a <c>{"content":[...]}</c> object as a call result; the caller keeps the
    /// raw text when this refuses.
    /// </summary>
    private static CallToolResult? ToolResultOf(JsonElement json)
    {
        try
        {
            return json.Deserialize<CallToolResult>(McpJsonUtilities.DefaultOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// A tool returning some other .NET type is recorded in its JSON form, and to-string
    /// covers what will not serialize at all.
    /// </summary>
    private static string Serialize(object value)
    {
        try
        {
            return JsonSerializer.Serialize(value, AIJsonUtilities.DefaultOptions);
        }
        catch (Exception ex) when (ex is NotSupportedException or JsonException or InvalidOperationException)
        {
            return value.ToString() ?? "";
        }
    }

    private static Answer TextAnswer(string text) => new(text, text, false);

    private static Answer Join(IEnumerable<AIContent> parts)
    {
        var text = string.Join("\n", parts.OfType<TextContent>().Select(c => c.Text));
        return new Answer(text, text, false);
    }

    /// <summary>
    /// <c>structuredContent</c> is the machine-readable payload; a result without it keeps
    /// the text.
    /// </summary>
    private static Answer Read(CallToolResult result)
    {
        var text = string.Join("\n", result.Content.OfType<TextContentBlock>().Select(b => b.Text));
        // The article id is read from structuredContent when present, so a tool may show prose
        // text while its id comes from the structured payload.
        var payload = result.StructuredContent?.GetRawText() ?? text;
        return new Answer(text, payload, result.IsError == true);
    }

    /// <summary>
    /// Only the article-creating tools yield an id. The profile tool's id is read from its
    /// <c>article</c> wrapper; the other tool's from a <c>{"documentType": 0, "id": N}</c>
    /// response.
    /// </summary>
    private static int? ArticleIdOf(string tool, string payload)
    {
        if (tool != CreateArticleFromProfileTool && tool != CreateArticleTool)
        {
            return null;
        }

        JsonDocument json;
        try
        {
            json = JsonDocument.Parse(payload);
        }
        catch (JsonException)
        {
            return null;
        }

        using (json)
        {
            var root = json.RootElement;
            if (tool == CreateArticleFromProfileTool)
            {
                // Here the id sits one level down, as in {"article":{"id":42}}, which gives 42.
                return Property(root, "article") is { } article ? PositiveId(Property(article, "id")) : null;
            }

            // Only a documentType of exactly 0 counts; any other type, or a non-integer value,
            // yields no id even when an id is present.
            if (Property(root, "documentType") is { ValueKind: JsonValueKind.Number } type && type.TryGetInt32(out var documentType) &&
                documentType == 0)
            {
                return PositiveId(Property(root, "id"));
            }

            return null;
        }
    }

    private static JsonElement? Property(JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // Keys match case-insensitively, so "ID" and "id" both count; Take(2) is enough to tell
        // one match from several.
        var matches = element.EnumerateObject()
            .Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
            .Take(2)
            .ToList();
        // A payload with two matching keys is ambiguous, so anything but exactly one match
        // drops the value rather than guessing.
        return matches.Count == 1 ? matches[0].Value : null;
    }

    /// <summary>
    /// Zero, negative, fractional and out-of-range numbers all give no id.
    /// </summary>
    private static int? PositiveId(JsonElement? value) =>
        value is { ValueKind: JsonValueKind.Number } id && id.TryGetInt32(out var numeric) && numeric > 0 ? numeric : null;

    /// <summary>
    /// Cut at character 8,000, but back up one character when the cut would split a UTF-16
    /// surrogate pair.
    /// </summary>
    private static string Cap(string text) =>
        text.Length <= MaxResultLength
            ? text
            : text[MaxResultLength - 1] is var last && char.IsHighSurrogate(last)
                ? text[..(MaxResultLength - 1)]
                : text[..MaxResultLength];

    private sealed record Answer(string Text, string Payload, bool IsError);
}
