/*
 * Masks sensitive values in the results of tools flagged with RedactsSecretsAttribute. The
 * constructor collects the flagged wire names once; the static Filter runs the tool, then sends
 * its result to Redact when the called name is in that set. JSON-looking text and structured
 * content are parsed, and each string leaf is masked by the rules its property name selects. Other
 * text is masked whole as free text. Results are rewritten in place.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using Gallerel.Libraries.Core.BizTalk.Articles;

namespace Gallerel.Core.McpServer.Tools;

/// <summary>The transport filter that runs <see cref="SensitiveValueScanner"/> over every result a
/// <see cref="RedactsSecretsAttribute">declared tool</see> returns, so every tool that opts in to the
/// marker leaves the server through this one gate rather than through code each tool had to remember.</summary>
public sealed class SecretRedaction
{
    private readonly HashSet<string> _toolNames = new(StringComparer.Ordinal);

    /// <summary>The tools this instance will redact.</summary>
    public IReadOnlyCollection<string> ToolNames => _toolNames;

    /// <summary>Reads the marker off the same tool collection the server advertises, so nothing else
    /// has to keep a parallel list of which tools return live values.</summary>
    public SecretRedaction(IEnumerable<McpServerTool> tools)
    {
        foreach (var tool in tools)
        {
            // Any marker among the metadata includes the tool. The ordinal set keeps one entry per
            // name, and a call whose name differs only in case will not match.
            if (tool.Metadata.OfType<RedactsSecretsAttribute>().Any())
                _toolNames.Add(tool.ProtocolTool.Name);
        }
    }

    /// <summary>The middleware the filter installs: calls the rest of the pipeline, then rewrites the
    /// result of any request whose tool the marker named. Resolves <see cref="SecretRedaction"/> from
    /// the request's own service provider, so the filter holds no reference to a particular
    /// <i>instance</i>.</summary>
    public static McpRequestHandler<CallToolRequestParams, CallToolResult> Filter(
        McpRequestHandler<CallToolRequestParams, CallToolResult> next) =>
        async (request, cancellationToken) =>
        {
            // The tool runs first; if it throws, nothing below runs and the exception propagates
            // unchanged.
            var result = await next(request, cancellationToken);
            // Without a registered SecretRedaction in the request's services, every result passes
            // through unchanged.
            var redaction = request.Services?.GetService<SecretRedaction>();
            if (redaction is null)
                return result;

            var name = request.Params?.Name;
            return name is not null && redaction._toolNames.Contains(name)
                ? Redact(result)
                : result;
        };

    /// <summary>Rewrites a tool result — every text block, and the structured payload where there is one.</summary>
    public static CallToolResult Redact(CallToolResult result)
    {
        foreach (var block in result.Content.OfType<TextContentBlock>())
            block.Text = RedactText(block.Text);

        if (result.StructuredContent is { } structured)
        {
            // Re-serialised only when RedactNode reports a change, so an untouched payload keeps
            // its original element.
            var node = JsonNode.Parse(structured.GetRawText());
            if (node is not null && RedactNode(node))
                result.StructuredContent = JsonSerializer.SerializeToElement(node, McpJsonUtilities.DefaultOptions);
        }

        return result;
    }

    /// <summary>Redacts one string result. A string whose body starts as a JSON object or array is
    /// parsed and walked rather than scanned raw — masking the text in place would corrupt its quoting
    /// and escaping, which matters precisely for <c>gallerel_catch_events_by_address</c> and the
    /// filter tools, whose results are themselves documents a caller parses.</summary>
    public static string RedactText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        var trimmed = text.TrimStart();
        JsonNode? node = null;
        // Only the check trims; the full text is parsed, since JSON allows leading whitespace.
        if (trimmed.StartsWith('{') || trimmed.StartsWith('['))
        {
            // Text that only starts like JSON falls back to plain free-text masking.
            try { node = JsonNode.Parse(text); }
            catch (JsonException) { node = null; }
        }

        // IsProse treats a null property name as prose, so plain text is masked by the free-text
        // rules.
        if (node is null)
            return RedactString(text, null);

        // An unchanged tree returns the original string and keeps its formatting; a changed tree
        // is re-written, so its whitespace may differ.
        return RedactNode(node) ? node.ToJsonString(McpJsonUtilities.DefaultOptions) : text;
    }

    /// <summary>Walks a JSON tree rewriting every string leaf; returns whether anything changed, so a
    /// caller can skip re-serialising a result the filter left alone.</summary>
    private static bool RedactNode(JsonNode node, string? propertyName = null)
    {
        var changed = false;
        switch (node)
        {
            case JsonObject obj:
                // Walks a snapshot because the loop assigns obj[key] and must not alter the
                // collection it enumerates.
                foreach (var property in obj.ToList())
                {
                    // Only string leaves are masked. Numbers and booleans recurse and match no
                    // case, and JSON nulls are skipped.
                    if (property.Value is JsonValue { } leaf && leaf.TryGetValue<string>(out var s) && s is not null)
                    {
                        var redacted = RedactString(s, property.Key);
                        if (!string.Equals(redacted, s, StringComparison.Ordinal))
                        {
                            obj[property.Key] = redacted;
                            changed = true;
                        }
                    }
                    else if (property.Value is not null)
                    {
                        // The key passes down as context: an array below uses it for its elements,
                        // while an object supplies its own keys.
                        changed |= RedactNode(property.Value, property.Key);
                    }
                }
                break;

            case JsonArray arr:
                for (var i = 0; i < arr.Count; i++)
                {
                    if (arr[i] is JsonValue { } leaf && leaf.TryGetValue<string>(out var s) && s is not null)
                    {
                        // Example: in {"Comments":["a","b"]} both strings are masked as free text,
                        // and elements of a top-level array get null and count as prose too.
                        var redacted = RedactString(s, propertyName);
                        if (!string.Equals(redacted, s, StringComparison.Ordinal))
                        {
                            arr[i] = redacted;
                            changed = true;
                        }
                    }
                    else if (arr[i] is { } element)
                    {
                        changed |= RedactNode(element, propertyName);
                    }
                }
                break;
        }
        return changed;
    }

    /// <summary>Masks one string value: a value under a <i>prose</i> field is masked as free text and
    /// keeps the rest of its context; any other value is masked as an address.</summary>
    private static string RedactString(string text, string? propertyName)
    {
        // The prose test is a case-insensitive substring match, so ErrorDescription and ReasonCode
        // are prose while Address is masked as an address.
        if (IsProse(propertyName))
            return SensitiveValueScanner.Default.MaskFreeText(text, out _);

        var masked = SensitiveValueScanner.Default.MaskAddress(text, out var addressFound);
        return masked;
    }

    /// <summary>A field whose content is context about a value rather than the value itself.</summary>
    private static bool IsProse(string? propertyName) =>
        propertyName is null
            || propertyName.Contains("Description", StringComparison.OrdinalIgnoreCase)
            || propertyName.Contains("Comment", StringComparison.OrdinalIgnoreCase)
            || propertyName.Contains("Summary", StringComparison.OrdinalIgnoreCase)
            || propertyName.Contains("Explanation", StringComparison.OrdinalIgnoreCase)
            || propertyName.Contains("Reason", StringComparison.OrdinalIgnoreCase);
}
