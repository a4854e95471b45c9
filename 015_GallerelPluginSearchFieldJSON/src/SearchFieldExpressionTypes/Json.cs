/*
 * Selects values from a JSON body with a JSON path, optionally ending in an aggregate suffix such
 * as .avg(). It also works backwards from a text selection in the body to suggest JSON path
 * expressions. ExtractValuesFromEvent strips a recognized suffix and walks every matched token
 * once. It either collects their string forms or fills a count or number list that is reduced
 * after the walk. ResolveExpressions replays the body token by token to find the path at the
 * selection's start, returning that path plus a copy with every array index widened to [*]. Both
 * rewind the caller's stream and close it when their reader is disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using Gallerel.Plugin.SearchField.JSON.Extensions;
using System.Text.RegularExpressions;

namespace Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes
{
    public class JSON : SearchFieldContextBodyResolverExpressionType
    {
        public override Guid PluginGUID => Guid.Parse("3EF647B7-AC05-4D73-8E97-005E4130A7F0");

        public override string Name => "JSON Path";

        public override string Description => "Extracts data from JSON formatted files using JSON path.";

        public override string WebSite => "http://www.vendor.example";

        public override string SettingsSchema => null;

        public override string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// Returns the distinct trimmed values of the matched tokens, or one aggregate value when
        /// the expression ends in a recognized function suffix.
        /// </summary>
        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            if (String.IsNullOrEmpty(expression))
                throw new ArgumentException("Expression is empty!");

            if (bodyStream == null)
                throw new ArgumentException("Message data is null!");

            HashSet<string> returnValues = new HashSet<string>();

            // Every matched number counts in the dataset functions, repeats included: 2, 2, 4
            // averages to 2.67.
            List<double> listToCalcFrom = new List<double>();
            bodyStream.Position = 0;
            string friendlyFunctionName = "";
            try
            {
                JsonFunction functionResult = JsonFunction.None;

                // Handle functions
                if (expression.EndsWith("()"))
                {
                    if (expression.EndsWith(".length()"))
                    {
                        friendlyFunctionName = "length()";
                        // Cuts at the last dot, so $.items[*].price.avg() becomes
                        // $.items[*].price, which selects the prices to average.
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        functionResult = JsonFunction.Length;
                    }
                    else if (expression.EndsWith(".stddev()"))
                    {
                        friendlyFunctionName = "stddev()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        functionResult = JsonFunction.Stddev;
                    }
                    else if (expression.EndsWith(".avg()"))
                    {
                        friendlyFunctionName = "avg()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        functionResult = JsonFunction.Avg;
                    }
                    else if (expression.EndsWith(".max()"))
                    {
                        friendlyFunctionName = "max()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        functionResult = JsonFunction.Max;
                    }
                    else if (expression.EndsWith(".min()"))
                    {
                        friendlyFunctionName = "min()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        functionResult = JsonFunction.Min;
                    }
                }

                // Counts matched tokens for length(), nulls included, since the Length case never
                // inspects the token.
                long lengthResult = 0;

                using (StreamReader sr = new StreamReader(bodyStream))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        // Loads the whole body into a token tree and visits every match in
                        // document order; no match yields an empty set, or "0" for length().
                        foreach (var element in JToken.ReadFrom(reader).SelectTokens(expression))
                        {
                            switch (functionResult)
                            {
                                case JsonFunction.None:
                                    if (element.Type != JTokenType.Null)
                                    {
                                        if (element.Type == JTokenType.Date)
                                        {
                                            // Dates are written in the round-trip O format, whose
                                            // output the culture does not change, so full
                                            // precision and kind are kept.
                                            var convertedDate = Convert.ToDateTime(element).ToString("O", CultureInfo.GetCultureInfo("sv-SE"));
                                            returnValues.Add(convertedDate);
                                        }
                                        else
                                        {
                                            // Strings, numbers and booleans convert to text; an
                                            // object or array fails the cast, and the exception
                                            // reaches the catch below.
                                            string s = ((string)element).Trim();
                                            returnValues.Add(s);
                                        }
                                    }
                                    break;
                                case JsonFunction.Length:
                                    lengthResult++;
                                    break;
                                default: // Dataset functions, may or may not caste to doubles
                                    // Numeric tokens are parsed from their invariant text form.
                                    // Other tokens are tried the same way, so a string such as
                                    // "3.5" still counts.
                                    if (element.Type == JTokenType.Integer || element.Type == JTokenType.Float)
                                    {
                                        listToCalcFrom.Add(Double.Parse((string)element, CultureInfo.InvariantCulture));
                                    }
                                    else
                                    {
                                        // try to cast
                                        try
                                        {
                                            listToCalcFrom.Add(Double.Parse((string)element, CultureInfo.InvariantCulture));
                                        }
                                        catch (Exception ex)
                                        {
                                            // A value that cannot parse, such as "abc" under
                                            // avg(), stops the whole call with the token type and
                                            // function named in the message.
                                            throw new InvalidCastException(string.Format("Data Type was {0}, expected Integer or Float to execute function {1}", element.Type, friendlyFunctionName), ex);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                // Functions
                if (functionResult != JsonFunction.None)
                {
                    // length() reports the count even when it is zero.
                    if (functionResult == JsonFunction.Length)
                    {
                        returnValues.Add(lengthResult.ToString());
                    }
                    // With no numbers collected, the dataset functions add nothing and the set
                    // comes back empty.
                    if (listToCalcFrom.Count > 0)
                    {
                        if (functionResult == JsonFunction.Max)
                        {
                            double result = listToCalcFrom.Max();
                            // double.ToString uses the current culture, so 2.5 may come out as 2,5
                            // on some machines.
                            returnValues.Add(result.ToString());
                        }
                        else if (functionResult == JsonFunction.Min)
                        {
                            double result = listToCalcFrom.Min();
                            returnValues.Add(result.ToString());
                        }
                        else if (functionResult == JsonFunction.Avg)
                        {
                            // Example: matches 1, 2 and 6 average to 3.
                            double result = listToCalcFrom.Average();
                            returnValues.Add(result.ToString());
                        }
                        else if (functionResult == JsonFunction.Stddev)
                        {
                            double result = listToCalcFrom.StdDev();
                            returnValues.Add(result.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Traces the full exception, then rethrows it with its original stack.
                Trace.Write(ex.ToString());
                throw;
            }

            return returnValues;
        }

        /// <summary>
        /// Maps a selection in the body text to candidate JSON paths: the path of the token at the
        /// start of the selection, and the same path with every array index replaced by [*].
        /// </summary>
        public override HashSet<string> ResolveExpressions(
            IDictionary<string, string> contextProperties,
            Stream bodyStream, InputSelection bodyInputSelection,
            string contextKeySelected,
            InputSelection contextInputSelection)
        {
            if (bodyStream == null)
            {
                throw new ArgumentException("Body is missing!");
            }

            // Only StartLine and StartChar of the selection are used below.
            if (bodyInputSelection == null)
            {
                throw new ArgumentException("No selection for the body is set!");
            }

            string previousPath = string.Empty;
            string path = string.Empty;

            // Rewinds so the reader's line and column counts start at the beginning of the body.
            bodyStream.Position = 0;

            using (StreamReader sr = new StreamReader(bodyStream))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        // Picks the first token on the selection's start line whose reader
                        // position, taken after the token is read, is at or past the start column.
                        if (reader.LineNumber == bodyInputSelection.StartLine && reader.LinePosition >= bodyInputSelection.StartChar)
                        {
                            path = reader.Path;

                            break;
                        }
                        else
                        {
                            // If the reader has moved past the start line without a match, the
                            // selection began after the last token on that line or on a line
                            // without tokens, so the previous token's path is used.
                            if (reader.LineNumber > bodyInputSelection.StartLine)
                            {
                                path = previousPath;
                                break;
                            }
                        }

                        // Remembered for the fallback above when the next token lands on a later
                        // line.
                        previousPath = reader.Path;
                    }
                }
            }

            var expressions = new HashSet<string>();

            // A body that ends before the start line, or a fallback with no earlier token, leaves
            // the path empty, and the result set is then empty.
            if (!string.IsNullOrWhiteSpace(path))
            {
                expressions.Add(path);

                // For example, $.orders[3].lines[0].sku also yields $.orders[*].lines[*].sku; a
                // path without indexes yields the same string, which the set keeps once.
                expressions.Add(Regex.Replace(path, @"(\[\d+\])", "[*]"));
            }

            return expressions;
        }

        public override string UpdateExpression(string expression)
        {
            return expression;
        }

        /// <summary>
        /// Aggregate suffixes parsed from the end of an expression; None means plain value
        /// extraction.
        /// </summary>
        public enum JsonFunction
        {
            None,
            /// <summary>
            /// length()
            /// </summary>
            Length,
            /// <summary>
            /// stddev()
            /// </summary>
            Stddev,
            /// <summary>
            /// avg()
            /// </summary>
            Avg,
            /// <summary>
            /// max()
            /// </summary>
            Max,
            /// <summary>
            /// min()
            /// </summary>
            Min
        }
    }
}
