/*
 * Runs a regular expression over one message context property and returns trimmed text from chosen
 * capture groups, or from whole matches when no groups are chosen. ExtractValuesFromEvent checks
 * the expression and hands off to InternalExtractValuesFromEvent. That method parses the JSON
 * settings, picks the property by key, builds the regex options and calls TestMatch for the first
 * match or for every match. TestMatch asks GetRegExGroups to turn the comma-separated group list
 * into numeric indices and names, then adds the selected groups to a shared HashSet, which drops
 * duplicates.
 */
namespace Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes;

using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.RegEx.Helpers;
using Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContextWithCapturingGroups.Helpers;
using Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContextWithCapturingGroups.Models;

using System.Text.RegularExpressions;

using Match = System.Text.RegularExpressions.Match;

/// <summary>
/// Extracts values from a message context property using a RegEx with capturing groups
/// </summary>
/// <seealso cref="Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyExpressionType" />
public class RegExOnMessageContextWithCapturingGroups : SearchFieldContextBodyExpressionType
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
            return Guid.Parse("{B4138181-36F2-4997-9F86-46A26357490B}");
        }
    }

    /// <summary>
    /// Gets the name of the plugin.
    /// </summary>
    /// <value>
    /// The name of the plugin.
    /// </value>
    public override string Name
    {
        get
        {
            return "RegEx on Message Context with capturing groups";
        }
    }

    //Get a short description of what the plugin does
    public override string Description
    {
        get
        {
            return
                "Extracts a value from a specified key in the message context using a regular expression with group(s). This default extractor loads the entire message into RAM so make sure to apply this extraction method on smaller messages only";
        }
    }

    public override string WebSite => "https://www.product-site.example/";

    // Check what kind of settings schema the plugin has
    public override string SettingsSchema
    {
        get
        {
            return SchemaJsonHelper.GetSettingsSchemaXPathWithRegEx();
        }
    }

    // Version
    public override string Version
    {
        get
        {
            return BaseHelper.Version;
        }
    }

    /// <summary>
    /// Parses the value from the message context.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <param name="contextProperties">The context properties.</param>
    /// <param name="bodyStream">Binary message stream</param>
    /// <returns>The matching values.</returns>
    /// <exception cref="System.ArgumentException">
    /// Expression is empty!
    /// </exception>
    public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
    {
        // Only null or empty is rejected here; other malformed input surfaces as ArgumentException
        // from the JSON parse.
        if (string.IsNullOrEmpty(expression))
        {
            throw new ArgumentException("Expression is empty!");
        }

        try
        {
            // bodyStream is not passed on, so only context properties are searched.
            return InternalExtractValuesFromEvent(expression, contextProperties);
        }
        catch (Exception)
        {
            throw;
        }
    }

    private HashSet<string> InternalExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties)
    {
        SettingsModel_RegExOnMessageContextWithCapturingGroups settings;

        try
        {
            settings = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsModel_RegExOnMessageContextWithCapturingGroups>(expression);
        }
        catch (Exception ex)
        {
            throw new ArgumentException($"The expression is not valid!", ex);
        }

        var matchingValues = new HashSet<string>();

        // Without a dictionary or the key, the result is an empty set. A null property value is
        // searched as an empty string.
        if (contextProperties is not null && contextProperties.TryGetValue(settings.Key, out var value))
        {
            System.Text.RegularExpressions.RegexOptions options = BaseHelper.REGEX_OPTIONS;

            // Note: The value here is the value of the context property.
            var bodyAsString = value ?? "";
            // Multiline is added on top of the shared options only when the settings ask for it,
            // so that ^ and $ also match at line breaks.
            if (settings.RegExMultiLine)
            {
                options |= RegexOptions.Multiline;
            }

            // When RegExGlobal is false only the first match is used. If nothing matches,
            // Regex.Match returns a failed match, and TestMatch then adds nothing because its
            // groups have zero length and no success.
            if (!settings.RegExGlobal)
            {
                var match = Regex.Match(
                    bodyAsString,
                    settings.RegEx,
                    options,
                    TimeSpan.FromSeconds(BaseHelper.REGEX_TIMEOUT));

                TestMatch(settings, matchingValues, match);
            }
            else
            {
                var matches = Regex.Matches(
                    bodyAsString,
                    settings.RegEx,
                    options,
                    TimeSpan.FromSeconds(BaseHelper.REGEX_TIMEOUT));
                foreach (Match match in matches)
                {
                    TestMatch(settings, matchingValues, match);
                }
            }
        }

        return matchingValues;
    }

    /// <summary>
    /// Updates the expression to include any new settings added to the plugin.
    /// </summary>
    /// <param name="expression"></param>
    /// <returns></returns>
    public override string UpdateExpression(string expression)
    {
        try
        {
            // Round-tripping through the settings model writes every property the model has, with
            // defaults for any the stored JSON lacked. Newtonsoft's default handling drops members
            // the model does not know.
            var json = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsModel_RegExOnMessageContextWithCapturingGroups>(expression);

            return Newtonsoft.Json.JsonConvert.SerializeObject(json);
        }
        catch
        {
            // If expression is not valid JSON, return unchanged
            return expression;
        }
    }

    private void TestMatch(SettingsModel_RegExOnMessageContextWithCapturingGroups settingsModel,
        HashSet<string> extractedValues, Match match)
    {
        // Group selection applies only when RegExGroups is non-blank and yields at least one
        // entry; otherwise the whole match text is taken.
        if (!string.IsNullOrWhiteSpace(settingsModel.RegExGroups)
            && GetRegExGroups(settingsModel.RegExGroups,
                out var groups, out var namedGroups))
        {
            if (groups.Count > 0)
                // Support multiple groups in selection
            {
                var ix = 0;
                // ix is the position in match.Groups, so 0 is the whole match and 1 the first
                // group. For example, RegExGroups "0,2" with pattern (a)(b) on "ab" adds "ab" and
                // "b". Empty or failed groups have zero length and are skipped.
                foreach (System.Text.RegularExpressions.Capture capture in match.Groups)
                {
                    if (capture.Length > 0)
                    {
                        if (groups.Contains(ix))
                        {
                            extractedValues.Add(capture.Value.Trim());
                        }
                    }

                    ix++;
                }
            }

            {
                // Named entries are looked up after the numeric ones, whether or not any indices
                // were given. A name the pattern lacks gives an unsuccessful group and adds
                // nothing.
                foreach (var namedGroup in namedGroups)
                {
                    var group = match.Groups[namedGroup];
                    if (group.Success)
                    {
                        extractedValues.Add(group.Value.Trim());
                    }
                }
            }
        }
        else
        {
            // For a Match, Captures holds the single whole-match capture, so this adds the trimmed
            // matched text when it is non-empty.
            foreach (System.Text.RegularExpressions.Capture capture in match.Captures)
            {
                if (capture.Length > 0)
                {
                    extractedValues.Add(capture.Value.Trim());
                }
            }
        }
    }

    /// <summary>
    /// Parses a list such as "0,2-4,name" into groups [0,2,3,4] and namedGroups [name]. Entries are
    /// not trimmed before being stored as names.
    /// </summary>
    private bool GetRegExGroups(string regExGroups, out List<int> groups,
        out List<string> namedGroups)
    {
        var regExGroupsList = regExGroups.Split(',');

        groups = new List<int>();
        namedGroups = new List<string>();

        foreach (var regExGroup in regExGroupsList)
        {
            if (!string.IsNullOrWhiteSpace(regExGroup))
            {
                // IndexOf > 0 keeps a leading minus sign out of the range branch, so "-1" reaches
                // int.TryParse as a plain number. The end of a range is raised by one so the loop
                // includes it. A range part that is not a number makes Convert.ToInt32 throw, and
                // the exception leaves ExtractValuesFromEvent unchanged.
                if (regExGroup.ToString().IndexOf('-') > 0)
                {
                    var pos = regExGroup.Split('-');
                    var start = System.Convert.ToInt32(pos[0]);
                    var end = System.Convert.ToInt32(pos[1]) + 1;
                    for (var ix = start; ix < end; ix++)
                    {
                        groups.Add(ix);
                    }
                }
                else
                {
                    var inGroup = 0;
                    if (int.TryParse(regExGroup, out inGroup))
                    {
                        groups.Add(inGroup);
                    }
                    else
                    {
                        namedGroups.Add(regExGroup);
                    }
                }
            }
        }

        // An all-blank list such as ",," returns false, which sends TestMatch to its whole-match
        // branch.
        if (groups.Count > 0 || namedGroups.Count > 0)
        {
            return true;
        }

        return false;
    }
}
