/*
 * Plugs a JSON Path search field into the host. ExtractValuesFromEvent evaluates a path,
 * optionally ending in a function suffix, against a JSON body and returns the matched values or
 * one aggregate as a set of strings. ResolveExpressions works the other way: it maps a text
 * selection in the body to the JSON path of the token there. Both methods rewind the shared body
 * stream before reading it, and both close it when done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IM.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using IM.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using Gallerel.Plugin.SearchField.JSON.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Plugin.SearchField.JSON
{
    public class JSON : SearchFieldContextBodyResolverExpressionType
    {
        /// <summary>
        /// Selects how ExtractValuesFromEvent treats matched tokens: None returns their text,
        /// Length counts the matches, and the others aggregate numeric values.
        /// </summary>
        public enum JsonFunction
        {
            None,
            Length,
            Stddev,
            Avg,
            Max,
            Min,
        }

        public override Guid PluginGUID
        {
            get { return new Guid("3EF647B7-AC05-4D73-8E97-005E4130A7F0"); }
        }

        public override string Name
        {
            get { return "JSON Path"; }
        }

        public override string Description
        {
            get { return "Extracts data from JSON formated files. Using JSON path"; }
        }

        public override string WebSite
        {
            get { return "http://www.product-vendor.example"; }
        }

        public override string SettingsSchema
        {
            // No settings schema is offered for this expression type.
            get { return null; }
        }

        public override string Version
        {
            // Reads the file version of the assembly that holds this class, not an assembly
            // version attribute.
            get { return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion; }
        }

        /// <summary>
        /// Returns a set, so duplicate matches collapse: two tokens both holding "a" yield one
        /// entry.
        /// </summary>
        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, object> contextProperties, Stream bodyStream)
        {
            if (string.IsNullOrEmpty(expression))
                throw new ArgumentException("Expression is empty!");

            if (bodyStream == null)
                throw new ArgumentException("Message data is null!");

            var retVal = new HashSet<string>();
            var arr = new List<double>();

            // Rewinding requires a seekable stream; a body already read by the host would
            // otherwise parse as empty.
            bodyStream.Position = 0;

            var functionName = "";

            try
            {
                JsonFunction function = JsonFunction.None;
                // An expression ending in "()" that is not one of the five known suffixes is
                // passed on unchanged to SelectTokens.
                if (expression.EndsWith("()"))
                {
                    if (expression.EndsWith(".length()"))
                    {
                        functionName = "length()";
                        // Cuts at the last dot, so "$.items[*].length()" becomes "$.items[*]". The
                        // other suffixes are trimmed the same way.
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        function = JsonFunction.Length;
                    }
                    else if (expression.EndsWith(".stddev()"))
                    {
                        functionName = "stddev()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        function = JsonFunction.Stddev;
                    }
                    else if (expression.EndsWith(".avg()"))
                    {
                        functionName = "avg()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        function = JsonFunction.Avg;
                    }
                    else if (expression.EndsWith(".max()"))
                    {
                        functionName = "max()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        function = JsonFunction.Max;
                    }
                    else if (expression.EndsWith(".min()"))
                    {
                        functionName = "min()";
                        expression = expression.Substring(0, expression.LastIndexOf("."));
                        function = JsonFunction.Min;
                    }
                }

                long jsonArrayCount = 0;

                // Disposing the StreamReader also closes bodyStream by default, so callers cannot
                // reuse the stream after this returns.
                using (StreamReader sr = new StreamReader(bodyStream))
                using (JsonReader reader = new JsonTextReader(sr))
                {

                    foreach (var value in JToken.ReadFrom(reader).SelectTokens(expression))
                    {
                        // Length counts matched tokens, not array elements. "$.items[*].length()"
                        // counts each item, while "$.items.length()" matches the single array
                        // token and yields 1.
                        if (function == JsonFunction.Length)
                        {
                            jsonArrayCount++;
                        }
                        else if (function != JsonFunction.None)
                        {
                            // Both branches parse the token's string form with the invariant
                            // culture. The second branch lets numeric strings such as "3.5"
                            // through and turns anything else into an InvalidCastException that
                            // names the function.
                            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
                            {
                                arr.Add(double.Parse((string)value, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                try
                                {
                                    arr.Add(double.Parse((string)value, CultureInfo.InvariantCulture));
                                }
                                catch (Exception ex)
                                {
                                    throw new InvalidCastException(string.Format("Data Type was {0}, expected Integer or Float to execute function {1}", value.Type, functionName), ex);
                                }
                            }
                        }
                        else
                        {
                            // Date tokens are written in the "O" round-trip form rather than the
                            // reader's own string form.
                            if (value.Type == JTokenType.Date)
                            {
                                var dateValue = Convert.ToDateTime(value).ToString("O",CultureInfo.GetCultureInfo("sv-SE"));
                                retVal.Add(dateValue);
                            }
                            else 
                            {
                                // Trimming can make two matches equal, and the set then keeps only
                                // one of them.
                                retVal.Add(((string)value).Trim());
                            }
                        }
                    }
                }

                if (function != JsonFunction.None)
                {
                    if (function == JsonFunction.Length)
                    {
                        // The count is added even when nothing matched, giving "0".
                        retVal.Add(jsonArrayCount.ToString());
                    }
                    // With no numeric matches the aggregate functions return an empty set rather
                    // than a value. Results use double.ToString() and so follow the current
                    // culture.
                    if (arr.Count > 0)
                    {
                        if (function == JsonFunction.Max)
                        {
                            var max = arr.Max();
                            retVal.Add(max.ToString());
                        }
                        else if (function == JsonFunction.Min)
                        {
                            var min = arr.Min();
                            retVal.Add(min.ToString());
                        }
                        else if (function == JsonFunction.Avg)
                        {
                            var avg = arr.Average();
                            retVal.Add(avg.ToString());
                        }
                        else if (function == JsonFunction.Stddev)
                        {
                            // StdDev is an extension from this plugin's Extensions namespace,
                            // applied to the collected values.
                            var sd = arr.StdDev();
                            retVal.Add(sd.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Traces the full exception, then rethrows with the original stack trace.
                System.Diagnostics.Trace.Write(ex.ToString());
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Maps the start of the body selection to a JSON path. Only bodyStream and
        /// bodyInputSelection are read here.
        /// </summary>
        public override HashSet<string> ResolveExpressions(IDictionary<string, object> contextProperties, Stream bodyStream, InputSelection bodyInputSelection,
           string contextKeySelected, InputSelection contextInputSelection)
        {
            if (bodyStream == null)
                throw new ArgumentException("Body is missing!");

            if (bodyInputSelection == null)
                throw new ArgumentException("No selection for the body is set!");

            string oldPath = "";
            string path = "";

            bodyStream.Position = 0;

            using (StreamReader sr = new StreamReader(bodyStream))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {

                // Reads tokens in order. The first token on the start line at or past the start
                // column gives the path. If the reader skips past the start line, the previous
                // token's path is used instead.
                while (reader.Read())
                {
                    if (reader.LineNumber == bodyInputSelection.StartLine &&
                        reader.LinePosition >= bodyInputSelection.StartChar)
                    {
                        path = reader.Path;
                        break;
                    }

                    if (reader.LineNumber > bodyInputSelection.StartLine)
                    {
                        path = oldPath;
                        break;
                    }

                    // Remembers this token's path as the fallback for a selection that falls
                    // between tokens.
                    oldPath = reader.Path;
                }

                var retVal = new HashSet<string>();

                // If the stream ends before either condition is met, path stays empty and an empty
                // set is returned.
                if (!string.IsNullOrWhiteSpace(path))
                {
                    retVal.Add(path);
                    // Adds a wildcard form, so "items[2].name" also yields "items[*].name", which
                    // matches that field in every element.
                    retVal.Add(Regex.Replace(path,@"(\[\d+\])","[*]"));
                }
                return retVal;
            }
        }

        public override string UpdateExpression(string expression)
        {
            // Expressions need no rewriting for this type, so they are returned unchanged.
            return expression;
        }
    }
}
