/*
 * Pulls the distinct non-blank cell values out of a CSV body stream, following a JSON settings
 * expression. ExtractValuesFromEvent deserializes the settings and has GetFields turn the
 * comma-separated field list into column indexes and header names. It then builds a CsvHelper
 * configuration, rewinds the stream and skips the configured header rows. The selected cells of
 * every remaining row are gathered into one set, which is empty when the field list yields
 * nothing.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gallerel.Plugin.SearchField.FlatFile.SearchFieldExpressionTypes
{
    public class FlatFileCsv : Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyExpressionType
    {
        public override Guid PluginGUID => Guid.Parse("7A3CF382-46EC-4805-B759-6646A1B3EE3C");
        public override string Name => "Flat file CSV";
        public override string Description => "Extracts data from a CSV file";
        public override string WebSite => "https://www.gallerel.example/";
        public override string SettingsSchema => global::Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Helpers.SchemaJsonHelper.GetSettingsSchema();
        /// <summary>
        /// Returns the input unchanged, so stored expressions are used exactly as written.
        /// </summary>
        public override string UpdateExpression(string jsonExpression)
        {
            return jsonExpression;
        }

        public override string Version => Helpers.BaseHelper.Version;

        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            // A blank expression is rejected before any deserialization is attempted.
            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new ArgumentException("Expression is empty!");
            }

            // A set, so a value found in several rows or columns is returned once.
            var values = new HashSet<string>();

            // The interface is responsible for passing a valid expression of the
            // desired return type. As such we can assume that the cast will succeed.
            var expressionObj = JsonConvert.DeserializeObject<global::Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Models.SettingsModel_FlatFileCsv>(expression);
            try
            {
                // A blank field list, or one with no usable entries, skips reading entirely and
                // the empty set is returned.
                if (!string.IsNullOrWhiteSpace(expressionObj.Fields) && GetFields(expressionObj.Fields, out List<int> positions, out List<string> headerNames))
                {
                    var configuration = new CsvConfiguration(CultureInfo.CurrentCulture)
                    {
                        AllowComments = false,
                        IgnoreBlankLines = true,
                        Quote = string.IsNullOrWhiteSpace(expressionObj.Quote) ? '"' : expressionObj.Quote[0],
                        Delimiter = expressionObj.Delimiter
                    };

                    if (!string.IsNullOrWhiteSpace(expressionObj.Comment))
                    {
                        // Comment lines are recognised only when a comment string is given, and
                        // its first character becomes the marker.
                        configuration.Comment = string.IsNullOrWhiteSpace(expressionObj.Comment) ? '#' : expressionObj.Comment[0];
                        configuration.AllowComments = true;
                    }

                    if (expressionObj.IgnoreMissingField)
                    {
                        // With no handler, a row lacking a requested column does not raise an
                        // error.
                        configuration.MissingFieldFound = null;
                    }

                    // The stream must be seekable, since reading always restarts from the
                    // beginning.
                    bodyStream.Position = 0;
                    // Disposing the reader at the end of the block also disposes bodyStream.
                    using var streamReader = new StreamReader(bodyStream);
                    using var csvReader = new CsvReader(streamReader, configuration);

                    // Skip the header row(s)
                    for (int i = 0; i < expressionObj.HeaderRows; i++)
                    {
                        // Each header row is read as a header, so the last one read supplies the
                        // names used by GetField(headerName); a stream shorter than HeaderRows
                        // just ends the loop.
                        if (!csvReader.Read()) break;
                        csvReader.ReadHeader();
                    }

                    // Read the data rows
                    while (csvReader.Read())
                    {
                        foreach (var position in positions)
                        {
                            // Positions are zero-based column indexes, so "1-3" reads the second
                            // to fourth columns.
                            var value = csvReader.GetField(position);

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                values.Add(value);
                            }
                        }

                        foreach (var headerName in headerNames)
                        {
                            // Names are looked up exactly as split, spaces included: "Id, Name"
                            // looks up "Id" and " Name".
                            var value = csvReader.GetField(headerName);

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                values.Add(value);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Rethrows with the original stack, so errors reach the caller unchanged.
                throw;
            }

            return values;
        }

        /// <summary>
        /// Each non-blank comma-separated entry becomes a number, an inclusive range or a header
        /// name; "0,2-4,Name" gives positions 0, 2, 3, 4 and the name "Name".
        /// </summary>
        private bool GetFields(string fields, out List<int> positions, out List<string> headerNames)
        {
            var split = fields.Split(',');

            positions = new List<int>();
            headerNames = new List<string>();

            foreach (var s in split)
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    // A dash at index 0 does not count as a range, so "-5" is parsed below as
                    // position -5, while "First-Name" fails the number parse and becomes a header
                    // name.
                    if ((s.ToString().IndexOf('-') > 0))
                    {
                        //nr-nr
                        var subSplit = s.Split('-');

                        if (int.TryParse(subSplit[0], out var start) && int.TryParse(subSplit[1], out var stopp))
                        {
                            // The end is inclusive; a reversed range such as "3-1" adds nothing.
                            for (int i = start; i < stopp + 1; i++)
                            {
                                positions.Add(i);
                            }
                        }
                        else
                        {
                            headerNames.Add(s);
                        }
                    }
                    else
                    {
                        if (int.TryParse(s, out var position))
                        {
                            positions.Add(position);
                        }
                        else
                        {
                            headerNames.Add(s);
                        }
                    }
                }
            }

            // True when at least one position or header name was found.
            if ((positions.Count > 0) || (headerNames.Count > 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
