using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.FlatFile.Helpers;
using Gallerel.Plugin.SearchField.FlatFile.FlatFileFixedWidth.Helpers;
using Gallerel.Plugin.SearchField.FlatFile.FlatFileFixedWidth.Models;

namespace Gallerel.Plugin.SearchField.FlatFile.SearchFieldExpressionTypes
{
    /// <summary>
    /// This is the Search Field class of this plugin.
    /// </summary>
    public class FlatFileFixedWidth : SearchFieldContextBodyExpressionType
    {
        /// <summary>
        /// Fixed identifier the platform uses to recognise this plug-in; changing it makes stored
        /// search fields point at a different plug-in.
        /// </summary>
        public override System.Guid PluginGUID =>
            System.Guid.Parse("412E4369-6465-725f-466C-61745769643F");

        /// <summary>
        /// Gets the name that is used in the Web UI.
        /// </summary>
        public override string Name => "Flat file Fixed width";

        /// <summary>
        /// Gets the description that is displayed in the Web UI when selecting Search Field plug ins.
        /// </summary>
        public override string Description => "Extracts data from a fixed width file";

        // Accessed from the Web UI for Add/Remove Search Field plug in dialog
        public override string WebSite => "https://www.flatfile-plugin.example/";

        /// <summary>
        /// Get the schema with AutoFields
        /// </summary>
        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema(); 

        /// <summary>
        /// This method is used to update the expression if changed JSON model in next release
        /// </summary>
        /// <param name="jsonExpression">The expression in json string format.</param>
        /// <returns>A string containing the expressions JSON</returns>
        public override string UpdateExpression(string jsonExpression)
        {
            var model = new SettingsModel_FlatFileFixedWidth();

            // v3
            try
            {
                // A JSON object without an "ExpressionFields" key is an older single-field or
                // pre-container expression, so it is sent to the fallback path instead of being
                // read as the current model.
                if (jsonExpression.Contains('{') && !jsonExpression.Contains("ExpressionFields"))
                {
                    throw new System.Exception("old standard or not a correct expression");
                }
                
                model = JsonConvert.DeserializeObject<SettingsModel_FlatFileFixedWidth>(jsonExpression);
                // The lambda reassigns only its own parameter, but UpdateExpressionRows mutates
                // the same object, so the null lists are still replaced in the model.
                model.ExpressionFields.ForEach(ef => {
                    ef = UpdateExpressionRows(ef);
                });

                return JObject.FromObject(model).ToString(Formatting.None);
            }
            catch(System.Exception)
            {
                // v3 with no expression fields
                try
                {                    
                    // Older expressions held a bare field object or an array of fields; they are
                    // wrapped into the current container with an ExpressionFields list.
                    var list = GetOldJsonExpressionFields(jsonExpression);
                    
                    model.ExpressionFields.AddRange(list);

                    return JObject.FromObject(model).ToString(Formatting.None);
                }
                catch(System.Exception)
                {
                    // Old standard
                    return jsonExpression;
                }
            }           
        }

        /// <summary>
        /// Ensures both row lists are non-null so later serialization always writes empty arrays
        /// rather than nulls.
        /// </summary>
        ExpressionField UpdateExpressionRows(ExpressionField ef)
        {
            if (ef.SkipRows == null)
            {
                ef.SkipRows = new List<ExpressionConfigRowsFromTo>();
            }

            if (ef.Rows == null)
            {
                ef.Rows = new List<ExpressionConfigRowsFromTo>();
            }

            return ef;
        }

        /// <summary>
        /// Gets the version of the plugin. 
        /// Example "1.0.0.0" 
        /// </summary>
        public override string Version => BaseHelper.Version;

        /// <summary>
        /// Extracts the values from a file on the disk based on the search field expression.
        /// The plugin should follow the JSON Schema for defining what fields to extract.
        /// </summary>
        /// <param name="expression">The search field expression.</param>
        /// <param name="contextProperties">Metadata from the context of the current operation (not used).</param>
        /// <param name="bodyStream">The stream containing the body data as a file.</param>
        /// <returns>A hash set of all the extracted strings.</returns>
        /// <exception cref="System.ArgumentException">Expression is empty!</exception>
        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new System.ArgumentException("Expression is empty!");
            }

            // A set, so a value found on several lines or by several fields is reported once.
            var normalized = new HashSet<string>();

            SettingsModel_FlatFileFixedWidth model = JsonConvert.DeserializeObject<SettingsModel_FlatFileFixedWidth>(expression);

            try 
            {
                // Rewinds the stream because it may already have been read by an earlier step.
                bodyStream.Position = 0;
                using(var streamReader = new StreamReader(bodyStream))
                { 
                    // Row numbers are 1-based, matching Row, SkipRow and the From/To ranges.
                    var rowNumber = 1;
                    while (streamReader.Peek() >= 0)
                    {
                        string content = streamReader.ReadLine();
                        
                        // Each field is tested against the current row, so one line can yield
                        // values from several fields.
                        foreach(var field in model.ExpressionFields.Where(f => MatchRows(f, rowNumber)))
                        {
                            int startPosition = 0;
            
                            if (field.Pos.HasValue) 
                            { 
                                startPosition = field.Pos.Value; 
                            }
                            else if (field.EndPos.HasValue) 
                            { 
                                // EndPos counts back from the line end: a 20-character line with
                                // EndPos 5 starts at index 15. Pos wins when both are set.
                                startPosition = content.Length - field.EndPos.Value; 
                            }
            
                            var length = 0;
                            if (field.Len.HasValue) 
                            { 
                                length = field.Len.Value; 
                            } 
                            else if (field.EndLen.HasValue) 
                            { 
                                // EndLen is the count of characters left after the value: line
                                // length 20, start 15, EndLen 2 gives length 3.
                                length = content.Length - startPosition - field.EndLen.Value; 
                            }
                            
                            // Out-of-range positions or lengths, including negatives from EndPos
                            // or EndLen larger than the line, skip the field for this line instead
                            // of throwing.
                            if (content != null 
                                && 0 <= startPosition 
                                && 0 <= length 
                                && 0 < startPosition + length 
                                && startPosition + length <= content.Length)
                            {
                                // Padding is trimmed, and values that are blank after trimming are
                                // not stored.
                                var result = content.Substring(startPosition, length).Trim();
                                if (!string.IsNullOrWhiteSpace(result))
                                {
                                    normalized.Add(result);
                                }
                            }
                        }

                        rowNumber++;
                    }
                }
            } 
            catch 
            {
                throw;
            }

            return normalized;
        }

        /// <summary>
        /// Match field row and row to skip values
        /// </summary>
        /// <param name="field">ExpressionField model</param>
        /// <param name="rowNumber">Row of file content read.</param>
        /// <returns>True if match skip false ff not match skip</returns>
        public bool MatchRows(ExpressionField field, int rowNumber)
        {
            // if no condisions exist extract value
            if ((field.Rows == null 
                || field.Rows.Count == 0)
                && !field.Row.HasValue 
                && (field.SkipRows == null
                || field.SkipRows.Count == 0)
                && !field.SkipRow.HasValue)
            {
                return true;
            }

            // if skip row is set and it match then do not extract
            if (field.SkipRow.HasValue)
            {
                if (field.SkipRow.Value == rowNumber)
                {
                    return false; 
                }
            }

            // if a range to skip is set and the current row match then do not extract
            if (field.SkipRows != null 
                && field.SkipRows.Count > 0 
                && field.SkipRows.Any(sr => MatchFromTo(sr, rowNumber)))
            {
                return false;
            }

            // if row or rows is not set then extract is allowed (all lines)
            if (!field.Row.HasValue && field.Rows == null)
            {
                return true;
            }

            // if row is set and match then extraction is allowed
            if (field.Row.HasValue)
            {
                if (field.Row.Value == rowNumber)
                {
                    return true; 
                }
            }

            // if rows is set and condition is true then extraction is allowed
            if (field.Rows != null 
                && field.Rows.Count > 0 
                && field.Rows.Any(sr => MatchFromTo(sr, rowNumber)))
            {
                return true;
            }

            // if neither row nor rows is set then extraction is allowed
            if (!(field.Rows != null 
                && field.Rows.Count > 0
                || field.Row.HasValue))
            {
                return true;
            }

            // row or rows is set but did not match
            return false;
        }


        /// <summary>
        /// Checks if a rows is valid between or above from and to
        /// </summary>
        /// <param name="fromTo">From to indexes</param>
        /// <param name="rowNumber">The current row number to check</param>
        /// <returns></returns>
        public bool MatchFromTo(ExpressionConfigRowsFromTo fromTo, int rowNumber)
        {
            if (fromTo.From.HasValue && fromTo.To.HasValue) 
            { 
                return fromTo.From.Value <= rowNumber 
                    && rowNumber <= fromTo.To.Value; 
            }

            if (fromTo.From.HasValue && fromTo.From.Value <= rowNumber) 
            { 
                return true; 
            }

            if (fromTo.To.HasValue && rowNumber <= fromTo.To.Value) 
            { 
                return true; 
            }

            return false;
        }

        /// <summary>
        /// Returns an empty list when the text cannot be read as a field or field array, so callers
        /// get no fields instead of an exception.
        /// </summary>
        public List<ExpressionField> GetOldJsonExpressionFields(string jsonExpression)
        {
            var expressionFields = new List<ExpressionField>();

            // The first non-blank character chooses between a single field object and an array; an
            // empty or blank string throws here.
            if (jsonExpression.Trim().First() != '[')
            {
                try
                {
                    var expression = JsonConvert.DeserializeObject<ExpressionField>(jsonExpression);
                    expressionFields.Add(expression);
                }
                catch
                {
                    // do nothing
                }
            }
            else
            {
                try
                {
                    expressionFields = JsonConvert.DeserializeObject<List<ExpressionField>>(jsonExpression);
                }
                catch
                {
                    // do nothing
                }
            }

            return expressionFields;
        }

    }
} //namespace
