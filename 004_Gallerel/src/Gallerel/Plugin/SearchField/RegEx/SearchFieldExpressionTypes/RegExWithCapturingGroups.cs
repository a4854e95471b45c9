/*
 * Implements a search-field expression type that extracts values from a message body with a
 * regular expression. The expression string is JSON for the settings model. ExtractValuesFromEvent
 * checks its arguments, and InternalExtractValuesFromEvent deserializes the settings, reads the
 * whole stream into a string and runs one match or all matches. TestMatch turns each Match into
 * trimmed strings in a shared HashSet, using GetRegExGroups to parse the group selection.
 * UpdateExpression normalizes a stored expression by round-tripping it through the settings model.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.RegEx.Helpers;
using Gallerel.Plugin.SearchField.RegEx.RegExWithCapturingGroups.Helpers;
using Gallerel.Plugin.SearchField.RegEx.RegExWithCapturingGroups.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes
{
    /// <summary>
    /// Class <c>RegExWithCapturingGroups</c>, use RegEx with capturing groups.
    /// </summary>
    public class RegExWithCapturingGroups : SearchFieldContextBodyExpressionType
    {

        /// <summary>
        /// Gets the plugin G u ID.
        /// </summary>
        /// <value>
        /// The plugin G u ID.
        /// </value>
        public override Guid PluginGUID => Guid.Parse("8292B64E-9FCD-4A43-8819-91543E84A078");
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name of the plugin.
        /// </value>
        public override string Name => "RegEx with capturing groups";

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description of the plugin.
        /// </value>
        public override string Description => "Extracts a value from a message using a regular expression with group(s). This default extractor loads the entire message into RAM so make sure to apply this extraction method on smaller messages only";

        /// <summary>
        /// Gets the web site.
        /// </summary>
        /// <value>
        /// The web site.
        /// </value>
        public override string WebSite => "https://www.gallerel.com/";
        /// <summary>
        /// Gets the settings schema.
        /// </summary>
        /// <value>
        /// The settings schema.
        /// </value>
        public override string SettingsSchema => Gallerel.Plugin.SearchField.RegEx.RegExWithCapturingGroups.Helpers.SchemaJsonHelper.GetSettingsSchemaXPathWithRegEx();

       

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public override string Version => BaseHelper.Version;

        /// <summary>
        /// Extracts the values from event.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="contextProperties">The context properties.</param>
        /// <param name="bodyStream">The body stream.</param>
        /// <returns>HashSet&lt;System.String&gt;.</returns>
        /// <exception cref="ArgumentException">
        /// Expression is empty!
        /// or
        /// Message data is null!
        /// </exception>
        /// <exception cref="System.ArgumentException">Expression is empty!</exception>
        /// <exception cref="System.ArgumentException">Message data is null!</exception>
        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            // Both checks raise ArgumentException rather than ArgumentNullException, so the two
            // cases arrive as the same exception type.
            if (String.IsNullOrEmpty(expression))
            {
                throw new System.ArgumentException("Expression is empty!");
            }

            if (bodyStream == null)
            {
                throw new System.ArgumentException("Message data is null!");
            }

            try
            {
                // JSON errors arrive as ArgumentException, a slow pattern as
                // RegexMatchTimeoutException, and a malformed range in the group list as
                // FormatException.
                return this.InternalExtractValuesFromEvent(expression, bodyStream);
            }
            catch (Exception)
            {
                throw;
            }

        }

        private HashSet<string> InternalExtractValuesFromEvent(string expression, Stream bodyStream)
        {
            SettingsModel_RegExWithCapturingGroups settingsModel;

            try
            {
                // Missing JSON properties keep their defaults of null strings and false flags, so
                // {"RegEx":"..."} alone runs a single match without multiline mode.
                settingsModel = JsonConvert.DeserializeObject<SettingsModel_RegExWithCapturingGroups>(expression);
            }
            catch (Exception ex)
            {
                // The Newtonsoft parse error is kept as the inner exception.
                throw new System.ArgumentException($"The expression is invalid!", ex);
            }

            // Rewinding ensures the whole body is read even if the position was moved before this
            // call; a stream that cannot seek throws NotSupportedException here.
            bodyStream.Position = 0;
            // The entire body is held in memory as one string, decoded as UTF-8 unless a byte
            // order mark says otherwise.
            string bodyString = new StreamReader(bodyStream).ReadToEnd();

            // The set drops duplicates, compared case-sensitively after trimming, so two matches
            // yielding "42" give one value.
            var extractedValues = new HashSet<string>();

            // The base options ignore case and ignore unescaped whitespace in the pattern, where #
            // also starts a comment, so a literal space must be escaped or written as \s.
            RegexOptions regExOptions = BaseHelper.REGEX_OPTIONS;

            if (settingsModel.RegExMultiLine)
            {
                // Append ^$ on each line
                regExOptions = regExOptions | RegexOptions.Multiline;
            }

            // Both branches use the 30-second timeout from BaseHelper. Regex.Matches evaluates
            // lazily during the foreach, so the timeout can also fire inside the loop.
            if (!settingsModel.RegExGlobal)
            {
                // Return first match only
                Match matchFirst = Regex.Match(bodyString, settingsModel.RegEx, regExOptions, TimeSpan.FromSeconds((Int32)BaseHelper.REGEX_TIMEOUT));

                // A failed Match still reaches TestMatch; its groups report no success or length
                // and its Captures is empty, so nothing is added.
                this.TestMatch(settingsModel, extractedValues, matchFirst);
            }
            else
            {
                // Global match
                var matches = Regex.Matches(bodyString, settingsModel.RegEx, regExOptions, TimeSpan.FromSeconds((Int32)BaseHelper.REGEX_TIMEOUT));

                foreach (Match match in matches)
                {
                    TestMatch(settingsModel, extractedValues, match);
                }
            }

            return extractedValues;
        }

        /// <summary>
        /// Updates the expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>System.String.</returns>
        public override string UpdateExpression(string expression)
        {
            try
            {
                // Round-tripping drops unknown properties and writes every model property, filling
                // gaps with null or false; any failure returns the input unchanged.
                return JsonConvert.SerializeObject(JsonConvert.DeserializeObject<SettingsModel_RegExWithCapturingGroups>(expression));
            }
            catch
            {
                return expression;
            }
        }

        private void TestMatch(SettingsModel_RegExWithCapturingGroups settingsModel, HashSet<string> extractedValues, Match match)
        {
            // A blank list, or one with no entries such as ", ,", falls through to adding only the
            // whole matched text.
            if (!String.IsNullOrWhiteSpace(settingsModel.RegExGroups))
            {
                if (GetRegExGroups(settingsModel.RegExGroups, out List<int> groups, out List<string> namedGroups))
                {
                    if (groups.Count > 0)
                    {
                        var i = 0;
                        // i counts positions in match.Groups, where position 0 is the entire
                        // match; groups that did not participate or matched empty text fail the
                        // Length check.
                        foreach (Capture capture in match.Groups)
                        {
                            {
                                if (capture.Length > 0 && groups.Contains(i))
                                {
                                    extractedValues.Add(capture.Value.Trim());
                                }
                            }
                            i++;
                        }
                    }

                    foreach (var name in namedGroups)
                    {
                        // For a name the pattern lacks, the indexer returns an unsuccessful group,
                        // so unknown names are skipped instead of throwing.
                        var n = match.Groups[name];

                        if (n.Success)
                        {
                            extractedValues.Add(n.Value.Trim());
                        }
                    }

                    // Numeric and named selections can be mixed, as in "1,value2", and returning
                    // here keeps the whole-match fallback from also running.
                    return;
                }
            }

            // A successful Match's own Captures holds just the overall matched text.
            foreach (Capture capture in match.Captures)
            {
                if (capture.Length > 0)
                {
                    extractedValues.Add(capture.Value.Trim());
                }
            }
        }

        private bool GetRegExGroups(string regExGroups, out List<int> groups, out List<string> namedGroups)
        {
            string[] split = regExGroups.Split(',');
            groups = new List<int>();
            namedGroups = new List<string>();

            foreach (string s in split)
            {
                if (!String.IsNullOrWhiteSpace(s))
                {
                    // Only a hyphen after the first character marks a range; "-2" goes to TryParse
                    // and becomes the number -2.
                    if (s.ToString().IndexOf('-') > 0)
                    {
                        var splitIn = s.Split('-');
                        // Non-numeric bounds such as "a-b" throw FormatException, and any part
                        // after a second hyphen is ignored.
                        int first = Convert.ToInt32(splitIn[0]);
                        int to = Convert.ToInt32(splitIn[1]);

                        // Bounds are inclusive: "3-6" adds 3, 4, 5 and 6, while "6-3" adds
                        // nothing.
                        for (var x = first; x < to + 1; x++)
                        {
                            groups.Add(x);
                        }

                    }
                    else if (int.TryParse(s, out int number))
                    {
                        groups.Add(number);
                    }
                    else
                    {
                        // Entries are not trimmed, so "value1, value2" looks up " value2" with its
                        // leading space, while numbers tolerate spaces because TryParse allows
                        // them.
                        namedGroups.Add(s);
                    }
                }
            }

            // Example: "1,3-6,name" yields groups [1,3,4,5,6] and namedGroups [name]; a repeated
            // entry such as "1,1" is stored twice.
            if (groups.Count > 0 || namedGroups.Count > 0)
            {
                return true;
            }

            return false;
        }
    }
}
