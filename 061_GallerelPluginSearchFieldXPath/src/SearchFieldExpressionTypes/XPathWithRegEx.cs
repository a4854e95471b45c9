/*
 * Pulls strings out of a message body by selecting values with an XPath and running a regular
 * expression over each one. The settings come from the JSON expression. The regex options and the
 * list of groups are worked out once, before the loop over the XPath values. For each successful
 * match, either the whole match or the listed groups go through Add, which trims them and skips
 * blank ones, into one set. The context properties are never read, and UpdateExpression returns
 * the expression unchanged.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.XPath.Helpers;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes
{
    /// <summary>
    /// The expression is this model serialised as JSON.
    /// </summary>
    [Serializable]
    public class SettingsModel_XPathWithRegEx
    {
        public string XPath { get; set; }

        public string RegEx { get; set; }

        public string RegExGroups { get; set; }

        public bool RegExGlobal { get; set; }

        public bool RegExMultiLine { get; set; }
    }

    /// <summary>
    /// Runs a regular expression, with optional capturing groups, over each value an XPath selects.
    /// </summary>
    public class XPathWithRegEx : SearchFieldContextBodyExpressionType
    {
        public override Guid PluginGUID => Guid.Parse("DDA3EFDB-DDB5-409E-868D-51B7865C1E0A");

        public override string Name => "XPath with RegEx";

        public override string Description => "Extracts a value with an XPath and then applies a regular expression with group(s) to it";

        public override string WebSite => "https://www.vendor.example/";

        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema<SettingsModel_XPathWithRegEx>(
            ("XPath", FieldType.text, "XPath", "XPath used to extract data from the message body"),
            ("RegEx", FieldType.textarea, "Expression", "RegEx expression applied to each value the XPath extracts"),
            ("RegExGroups", FieldType.text, "RegEx groups", "RegEx group, leave empty to take the whole match (1,3,4,5,6 or 1,3-6 or named groups value1,value2)"),
            ("RegExGlobal", FieldType.checkbox, "Global", "Don't return after first match"),
            ("RegExMultiLine", FieldType.checkbox, "Multi line", "^ and $ match start/end of line"));

        public override string Version => BaseHelper.Version;

        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new ArgumentException("Expression is empty!");
            }

            if (bodyStream == null)
            {
                throw new ArgumentException("Message data is null!");
            }

            SettingsModel_XPathWithRegEx settings;
            try
            {
                settings = JsonConvert.DeserializeObject<SettingsModel_XPathWithRegEx>(expression);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("The expression is invalid!", ex);
            }

            // IgnoreCase and IgnorePatternWhitespace are always on, so unescaped spaces in the
            // pattern are ignored and an unescaped # starts a comment; only Multiline follows a
            // setting.
            var options = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | (settings.RegExMultiLine ? RegexOptions.Multiline : RegexOptions.None);
            // "1, 3-6,,name" gives ["1", "3-6", "name"]; a null or empty setting gives an empty
            // array, which means the whole match is taken.
            var groups = (settings.RegExGroups ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var values = new HashSet<string>();

            foreach (var value in XPathHelper.ExtractValuesFromStream(settings.XPath, bodyStream))
            {
                // The regex is built again for every XPath value, with a 30-second match timeout;
                // a match that runs longer throws RegexMatchTimeoutException.
                var regex = new Regex(settings.RegEx, options, TimeSpan.FromSeconds(30));
                // Without Global only the first match is used; when nothing matches, Match returns
                // an unsuccessful match, which the Success filter below drops.
                var matches = settings.RegExGlobal ? regex.Matches(value).ToList() : [regex.Match(value)];
                foreach (var match in matches.Where(m => m.Success))
                {
                    // The whole match is added only when no groups are listed; once groups are
                    // listed, only those groups are added.
                    if (groups.Length == 0)
                    {
                        Add(values, match.Value);
                    }

                    foreach (var group in groups)
                    {
                        // "3-6" takes groups 3 to 6; a number or a name takes that group.
                        var range = group.Split('-');
                        // "3-6" gives from 3 and to 6 and adds groups 3, 4, 5 and 6; "6-3" adds
                        // nothing because the loop never runs. A number past the pattern's groups
                        // yields an unsuccessful group with an empty value, which Add skips.
                        if (range.Length == 2 && int.TryParse(range[0], out var from) && int.TryParse(range[1], out var to))
                        {
                            for (var i = from; i <= to; i++)
                                Add(values, match.Groups[i].Value);
                        }
                        else
                        {
                            // A plain number such as "1" also lands here, and the string indexer
                            // resolves it to numbered group 1. A non-numeric range such as "a-b"
                            // is looked up as a group name.
                            Add(values, match.Groups[group].Value);
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Values are trimmed before they go into the set, so " x" and "x" end up as one entry;
        /// null, empty and whitespace-only values are dropped.
        /// </summary>
        private static void Add(HashSet<string> values, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                values.Add(value.Trim());
        }

        public override string UpdateExpression(string expression)
        {
            return expression;
        }
    }
}
