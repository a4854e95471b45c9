/*
 * Reads a JSON body and selects string tokens with a JSON path. Each token is Base64-decoded as
 * UTF-8 XML, and the trimmed values an XPath expression finds in that XML are collected. The
 * plugin expression is itself JSON that holds both paths; it is deserialized into the settings
 * model, whose field layout the schema helper publishes for the settings form. Each decoded string
 * becomes a fresh in-memory stream that the nested XPath helper reads once, forward only. Results
 * from every token merge into one set, so repeats collapse, and any failure is traced and
 * rethrown.
 */
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSONBase64DecodeXpath
{
    /// <summary>
    /// Shape of the expression string: ExtractValuesFromEvent deserializes it, and the schema's
    /// property names must match these two members.
    /// </summary>
    [Serializable]
    public class SettingsModel_XPathOnWrappedJsonPath
    {
        public string JsonPath { get; set; }

        public string XPathOnWrapped { get; set; }
    }

    /// <summary>
    /// Supplies the values half of the auto-fields container; its Default instance has both paths
    /// null, so the form starts empty.
    /// </summary>
    public class StaticValues : Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues
    {
        public SettingsModel_XPathOnWrappedJsonPath Default = new SettingsModel_XPathOnWrappedJsonPath();
    }

    public static class SchemaJsonHelper
    {
        /// <summary>
        /// Builds the settings form description as JSON: a container pairing the default values
        /// with one text input per settings property, keyed by the same property names as
        /// SettingsModel_XPathOnWrappedJsonPath.
        /// </summary>
        public static string GetSettingsSchemaXPathOnWrappedJsonPath()
        {
            Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues staticValues = new StaticValues();

            // Generate auto fields container
            var autoFieldsContainer = new Gallerel.Libraries.Models.Generic.AutoFields.AutoFieldsContainer
            {
                values = staticValues,
                schema = new List<Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.ISchema>(),
            };

            // Add schema for input JsonPath
            autoFieldsContainer.schema.Add(new Gallerel.Libraries.Models.Generic.AutoFields.Schemas.SchemaInput(
                property: "JsonPath",
                fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                label: "JsonPath",
                description: $"Expression used to extract data"));

            // Add schema for input XPathOnWrapped
            autoFieldsContainer.schema.Add(new Gallerel.Libraries.Models.Generic.AutoFields.Schemas.SchemaInput(
                property: "XPathOnWrapped",
                fieldType: Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                label: "Xpath on Base64 decoded Json Path",
                description: $"Xpath expression used to extract data from the inner XML"));

            // Serialize schema
            var serializedContainer = JsonConvert.SerializeObject(autoFieldsContainer);

            return serializedContainer;
        }
    }

    public class JSONBase64DecodeXpath : SearchFieldContextBodyExpressionType
    {
        public override Guid PluginGUID => Guid.Parse("E7745B63-D4B9-498E-9304-90915B64F3B8");

        public override string Name => "JSON Path Base64 Decode with XPath";

        public override string Description => "Extracts data from JSON formatted files. Using JSON path";

        public override string WebSite => "http://www.product.example/";

        /// <summary>
        /// Rebuilt and reserialized on every read, since the getter calls the helper each time.
        /// </summary>
        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchemaXPathOnWrappedJsonPath();

        /// <summary>
        /// Reports the file version of the assembly this class loads from.
        /// </summary>
        public override string Version => FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// Returns the distinct trimmed XPath results across all matched tokens. The set is empty
        /// when the JSON path matches nothing or the XPath finds only blank text.
        /// </summary>
        public override HashSet<string> ExtractValuesFromEvent(String expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {

            SettingsModel_XPathOnWrappedJsonPath indexParameters;

            try
            {
                indexParameters = JsonConvert.DeserializeObject<SettingsModel_XPathOnWrappedJsonPath>(expression);
            }
            catch (Exception ex)
            {
                // Malformed settings JSON surfaces as ArgumentException, with the parse error kept
                // as the inner exception.
                throw new ArgumentException("The expression is not valid!", ex);
            }

            if (bodyStream == null)
                throw new ArgumentException("Message data is null!");

            HashSet<string> returnValues = new HashSet<string>();

            // Rewinds so an earlier reader of the same stream does not hide the body; the stream
            // must be seekable, and disposing the StreamReader below also closes it.
            bodyStream.Position = 0;
            try
            {
                using (StreamReader sr = new StreamReader(bodyStream))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        // Loads the whole body into a token tree, then visits every token the JSON
                        // path selects, in document order.
                        foreach (var element in JToken.ReadFrom(reader).SelectTokens(indexParameters.JsonPath))
                        {
                            // Each match must be a string value holding Base64. An object or array
                            // fails the string cast and invalid Base64 throws FormatException;
                            // both reach the catch below.
                            var base64EncodedBytes = System.Convert.FromBase64String((string)element);
                            // The decoded bytes are read as UTF-8 text and written back into a
                            // stream, because the XPath helper reads streams rather than strings.
                            var encodedBase64StreamContainingTheXml = GenerateStreamFromString(System.Text.Encoding.UTF8.GetString(base64EncodedBytes));

                            foreach (var v in XPathHelper.ExtractValuesFromStream(indexParameters.XPathOnWrapped, encodedBase64StreamContainingTheXml))
                            {
                                // Trimming happens here, after the helper's blank check, so values
                                // differing only by surrounding whitespace merge in the set.
                                returnValues.Add(v.Trim());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception to trace listeners, then rethrows it unchanged with its
                // original stack.
                Trace.Write(ex.ToString());
                throw;
            }

            return returnValues;
        }

        /// <summary>
        /// Writes the string with StreamWriter's default UTF-8 encoding and rewinds, so the
        /// returned stream reads from its start.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new System.IO.StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public override string UpdateExpression(String expression)
        {
            return expression;
        }

        public class XPathHelper
        {
            /// <summary>
            /// Reads the XML once, collecting the non-blank text or attribute value of every node
            /// that matches the expression; the set drops duplicates.
            /// </summary>
            internal static HashSet<string> ExtractValuesFromStream(string expression, Stream stream)
            {
                HashSet<string> returnValues = new HashSet<string>();

                // A caller may pass a stream already read to its end, so it is rewound before the
                // XML reader starts.
                stream.Position = 0;

                try
                {
                    //Create the XPathCollection to store our expressions 
                    GotDotNet.XPath.XPathCollection xpc = new GotDotNet.XPath.XPathCollection();

                    //Add the XPath expression
                    xpc.Add(expression);

                    // Create the reader, ignoring DTDs

                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    // With DTDs ignored, a document carrying a DOCTYPE loads without it being
                    // processed, instead of the reader rejecting it.
                    settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;

                    using (var xr = System.Xml.XmlReader.Create(stream, settings))
                    {

                        using (GotDotNet.XPath.XPathReader r = new GotDotNet.XPath.XPathReader(xr, xpc))
                        {
                            // Keeps searching until the reader reaches end of input; each pass
                            // moves on to the next matching node.
                            while (r.ReadState != System.Xml.ReadState.EndOfFile)
                            {
                                // Find the next match 
                                if (r.ReadUntilMatch())
                                {
                                    // Which of the XPath expressions did we match?
                                    int i = 0;
                                    // Every expression index in the collection is checked, so a
                                    // node matching any of them is read.
                                    while (i < xpc.Count)
                                    {
                                        if (r.Match(i))
                                        {
                                            string output = string.Empty;

                                            // Attributes carry their value directly, while
                                            // elements need ReadString to collect their text
                                            // content.
                                            if (r.NodeType == System.Xml.XmlNodeType.Attribute)
                                            {
                                                output = string.Format("{0}", r.Value);
                                            }
                                            else
                                            {
                                                output = r.ReadString();
                                            }

                                            // Empty and whitespace-only matches, such as elements
                                            // without direct text, add nothing.
                                            if (!string.IsNullOrWhiteSpace(output))
                                            {
                                                returnValues.Add(output);
                                            }

                                        }

                                        System.Threading.Interlocked.Increment(ref i);
                                    }

                                }
                            }

                            r.Close();
                        }

                        xr.Close();
                    }

                }
                catch
                {
                    throw;
                }

                return returnValues;
            }
        }

        /// <summary>
        /// Names of the aggregate functions, nested inside this decoder with the same members as
        /// the enum in the JSON path class.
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
