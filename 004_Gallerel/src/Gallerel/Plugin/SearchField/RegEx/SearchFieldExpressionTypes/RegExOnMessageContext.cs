/*
 * Matches a regular expression against one message context property and returns the non-blank,
 * trimmed captures as a set. The expression argument is JSON that names the property key and the
 * pattern, and it is parsed again on every call. Each match uses the shared options and timeout
 * from BaseHelper, and the body stream is never read.
 */
namespace Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes;

using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.RegEx.Helpers;
using Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContext.Helpers;
using Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContext.Models;

using System.Text.RegularExpressions;

using Match = System.Text.RegularExpressions.Match;

/// <summary>
/// Extracts values from a message context property using a regular expression
/// </summary>
/// <seealso cref="Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyExpressionType" />
public class RegExOnMessageContext : SearchFieldContextBodyExpressionType
{
    /// <summary>
    /// Gets the plugin unique identifier.
    /// </summary>
    /// <value>
    /// The plugin unique identifier.
    /// </value>
    public override Guid PluginGUID
    {
        get
        {
            return Guid.Parse("{12743181-0B30-4AA6-94CD-10EEA6FD2B31}");
        }
    }

    public override string Name
    {
        get
        {
            return "RegEx on Message Context";
        }
    }

    public override string Description
    {
        get
        {
            return "Performs a RegEx on a specified key in the message context";
        }
    }

    /// <summary>
    /// The schema comes from SchemaJsonHelper and describes the JSON that ExtractValuesFromEvent
    /// expects as its expression.
    /// </summary>
    public override string SettingsSchema
    {
        get
        {
            // Check Schema as string
            return SchemaJsonHelper.GetSettingsSchema();
        }
    }

    public override string Version
    {
        get
        {
            return BaseHelper.Version;
        }
    }

    public override string WebSite => "http://www.plugin-company.example";

    public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
    {
        // Whitespace-only expressions are rejected here, before any JSON parsing is tried.
        if (string.IsNullOrWhiteSpace(expression))
        {
            throw new ArgumentException("Expression is empty!");
        }

        SettingsModel_RegExWithCapturingGroups settings;

        try
        {
            // Any deserialization failure is rethrown as ArgumentException with the original as
            // inner exception, so callers see one exception type for a bad expression.
            settings = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsModel_RegExWithCapturingGroups>(expression);
        }
        catch (Exception ex)
        {
            throw new ArgumentException($"The expression is not valid!", ex);
        }

        var matchingValues = new HashSet<string>();

        // A missing dictionary or an absent key is not an error, and the method then returns an
        // empty set. string.Format turns a null property value into an empty string, so a null
        // value just yields no matches.
        if (contextProperties is not null && contextProperties.TryGetValue(settings.Key, out var value))
        {
            // Note: The value here is the value of the context property.
            foreach (Match match in Regex.Matches(string.Format("{0}", value), settings.RegEx, BaseHelper.REGEX_OPTIONS, TimeSpan.FromSeconds(BaseHelper.REGEX_TIMEOUT)))
            {
                foreach (System.Text.RegularExpressions.Capture capture in match.Captures)
                {
                    // Only the whole-match capture is read. Whitespace-only captures are skipped,
                    // so no empty string reaches the set after Trim, and the HashSet collapses
                    // repeated values.
                    if (capture.Length > 0 && !string.IsNullOrWhiteSpace(capture.Value))
                    {
                        matchingValues.Add(capture.Value.Trim());
                    }
                }
            }
        }

        return matchingValues;
    }

    public override string UpdateExpression(string expression)
    {
        // No changes needed, return unchanged
        return expression;
    }
}
