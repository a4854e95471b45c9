/*
 * Turns the stored JSON policy for allowed web markup into an ArticleSecurityPolicy and checks
 * every list in it. ValidateAndDeserialize parses with Newtonsoft.Json, wraps any parse failure as
 * ArgumentException and then runs Validate. Resolve wraps that method and falls back to a fresh
 * default policy on blank input or any ArgumentException. Each list is checked first against a
 * name-shape pattern and then against a set of refused names. Attribute lists are also checked for
 * names that start with "on".
 */
namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Model.Config.SystemParameters;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Deserializes and validates the ArticleSecurityPolicy a Supporter writes under Configuration → System Parameters.
/// </summary>
/// <remarks>
/// The one place the policy is turned into an object, so no caller works from raw JSON and every path shares the
/// same validation. A null or blank value resolves to <see cref="ArticleSecurityPolicy"/>'s own defaults.
/// </remarks>
public static class ArticleSecurityPolicyResolver
{
    /// <summary>
    /// Replace makes lists in the JSON take the place of the lists a new policy starts with rather
    /// than being appended to them. Ignore keeps the defaults when the JSON holds explicit nulls,
    /// and leaves nulls out when serializing.
    /// </summary>
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        NullValueHandling = NullValueHandling.Ignore,
    };

    // A DNS host label. No scheme, path or port belongs in a site.
    private static readonly Regex Host = new(@"^[a-z0-9]([a-z0-9.-]*[a-z0-9])?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // The scheme of an href; what a browser compares case-insensitively anyway.
    private static readonly Regex Scheme = new(@"^[a-z][a-z0-9+.-]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // A CSS property, custom properties and vendor prefixes included.
    private static readonly Regex CssProperty = new(@"^-?[a-z][a-z-]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // An element or attribute name. The colon allows the namespaced SVG attributes such as xlink:href.
    private static readonly Regex MarkupName = new(@"^[a-z][a-z0-9:_-]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // Schemes that run script when followed.
    private static readonly HashSet<string> RefusedSchemes = new(StringComparer.OrdinalIgnoreCase) { "javascript", "vbscript", "data" };

    // Attributes whose value is not just data: source code or a reference to fetch.
    private static readonly HashSet<string> RefusedAttributes = new(StringComparer.OrdinalIgnoreCase) { "srcdoc", "href", "xlink:href" };

    // Elements that execute, host other pages, or are document structure rather than content.
    private static readonly HashSet<string> RefusedSvgElements = new(StringComparer.OrdinalIgnoreCase)
    {
        "script", "style", "iframe", "foreignObject", "animate", "animateMotion", "animateTransform", "set", "use",
    };

    // The refused SVG elements plus further elements that must not be added as other markup.
    private static readonly HashSet<string> RefusedOtherElements = new(
        RefusedSvgElements.Concat(new[] { "noscript", "template", "frame", "frameset", "svg", "math", "base", "meta", "link" }),
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the policy resolved with no override in place.
    /// </summary>
    public static ArticleSecurityPolicy DefaultPolicy =>
        new();

    /// <summary>
    /// Resolves the policy from its stored JSON value. Null, blank, or invalid JSON resolves to
    /// <see cref="DefaultPolicy"/> rather than throwing; use <see cref="ValidateAndDeserialize"/> where a bad
    /// value should be reported instead.
    /// </summary>
    /// <param name="json">The JSON of the ArticleSecurityPolicy SystemParameter, or null.</param>
    /// <returns>The resolved — and validated — <see cref="ArticleSecurityPolicy"/>.</returns>
    public static ArticleSecurityPolicy Resolve(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            // A fresh instance on each call, so a caller that changes its copy does not affect
            // others.
            return DefaultPolicy;
        }

        try
        {
            // Malformed JSON is rethrown as ArgumentException below, so it also reaches the
            // fallback.
            return ValidateAndDeserialize(json);
        }
        catch (ArgumentException)
        {
            // A rejected entry discards the whole stored policy rather than only the bad entry.
            return DefaultPolicy;
        }
    }

    /// <summary>
    /// Deserializes <paramref name="json"/> into an <see cref="ArticleSecurityPolicy"/> and validates it.
    /// </summary>
    /// <param name="json">The JSON of an ArticleSecurityPolicy.</param>
    /// <returns>The policy.</returns>
    /// <exception cref="ArgumentException">JSON is empty, malformed, or names an entry that could run code or is not a name at all.</exception>
    public static ArticleSecurityPolicy ValidateAndDeserialize(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new ArgumentException("ArticleSecurityPolicy JSON must not be empty.");
        }

        ArticleSecurityPolicy? policy;
        try
        {
            // A JSON literal null deserializes to null and is rejected just below.
            policy = JsonConvert.DeserializeObject<ArticleSecurityPolicy>(json, JsonSettings);
        }
        catch (JsonException exception)
        {
            throw new ArgumentException($"ArticleSecurityPolicy JSON is malformed: {exception.Message}", exception);
        }

        if (policy is null)
        {
            throw new ArgumentException("ArticleSecurityPolicy JSON deserialized to null.");
        }

        // Validation runs on the complete object, so the first bad entry in any list fails the
        // whole policy.
        Validate(policy);
        return policy;
    }

    /// <summary>
    /// Serializes <paramref name="policy"/> as the value a Supporter stores.
    /// </summary>
    /// <param name="policy">The policy a Supporter has assembled.</param>
    /// <returns>Its JSON, ready to save as the SystemParameter's value.</returns>
    public static string Serialize(ArticleSecurityPolicy policy)
    {
        // The same settings are used here, so null properties are omitted from the stored value.
        return JsonConvert.SerializeObject(policy, Formatting.Indented, JsonSettings);
    }

    private static void Validate(ArticleSecurityPolicy policy)
    {
        // Schemes must be bare names; for example "https:" fails the pattern because a colon is
        // not allowed, and "JavaScript" passes the pattern but is refused case-insensitively.
        CheckEach(policy.UnsafeLinks.AllowedSchemes, "UnsafeLinks.AllowedSchemes", Scheme, RefusedSchemes);
        // Sites are checked for shape only; for example "a.b" passes and "a.b:8080" fails on the
        // colon.
        CheckEach(policy.Iframes.AllowedSites, "Iframes.AllowedSites", Host);

        CheckEach(policy.Svg.AllowedElements, "Svg.AllowedElements", MarkupName, RefusedSvgElements);
        CheckAttributes(policy.Svg.AllowedAttributes, "Svg.AllowedAttributes");

        // Style properties have no refused set; shape is the only check.
        CheckEach(policy.Styles.AdditionalProperties, "Styles.AdditionalProperties", CssProperty);

        // This refused set adds further names such as svg, base and meta to the SVG list.
        CheckEach(policy.OtherMarkup.AdditionalElements, "OtherMarkup.AdditionalElements", MarkupName, RefusedOtherElements);
        CheckAttributes(policy.OtherMarkup.AdditionalAttributes, "OtherMarkup.AdditionalAttributes");
    }

    // Any attribute starting with "on" is refused as an event handler, since no fixed list of handlers is exhaustive.
    private static void CheckAttributes(IEnumerable<string> names, string list)
    {
        // Shape and the fixed refused names are checked first, so a malformed entry is reported as
        // invalid before the event-handler check runs.
        CheckEach(names, list, MarkupName, RefusedAttributes);

        // For example "onclick" matches the name pattern and is not in the refused set, but it is
        // caught here by its prefix.
        var handler = names.FirstOrDefault(name => name.StartsWith("on", StringComparison.OrdinalIgnoreCase));
        if (handler is not null)
        {
            throw new ArgumentException($"ArticleSecurityPolicy {list} must not name the event handler '{handler}'.");
        }
    }

    private static void CheckEach(IEnumerable<string> entries, string list, Regex shape, ISet<string>? refused = null)
    {
        foreach (var entry in entries)
        {
            // A null entry is reported as not valid instead of throwing inside the regex.
            if (entry is null || !shape.IsMatch(entry))
            {
                throw new ArgumentException($"ArticleSecurityPolicy {list} has an entry that is not valid: '{entry}'.");
            }

            // The refused check runs only on entries that passed the shape test, and it ignores
            // case.
            if (refused is not null && refused.Contains(entry))
            {
                throw new ArgumentException($"ArticleSecurityPolicy {list} must not name '{entry}'.");
            }
        }
    }
}
