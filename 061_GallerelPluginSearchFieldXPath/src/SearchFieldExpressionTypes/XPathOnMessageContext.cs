/*
 * Implements a search field expression type that reads XML from one message context value and
 * returns the values an XPath selects in it. The expression is the JSON form of
 * SettingsModel_XPathOnMessageContext, whose Key and XPath the settings form edits.
 * ExtractValuesFromEvent parses that JSON, looks up the context value and hands it to XPathHelper.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Plugin.SearchField.XPath.Helpers;
using Newtonsoft.Json;

namespace Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes
{
    /// <summary>
    /// The expression is this model serialised as JSON.
    /// </summary>
    [Serializable]
    public class SettingsModel_XPathOnMessageContext
    {
        public string Key { get; set; }

        public string XPath { get; set; }
    }

    /// <summary>
    /// Extracts values with an XPath from the XML held in a key of the message context.
    /// </summary>
    public class XPathOnMessageContext : SearchFieldContextBodyExpressionType
    {
        public override Guid PluginGUID => Guid.Parse("5CEAF82A-C009-43CF-9CA4-DB8E13A78A5F");

        public override string Name => "XPath on Message Context";

        public override string Description => "Performs an XPath on the XML in a specified key of the message context";

        public override string WebSite => "https://www.vendor.example/";

        /// <summary>
        /// The form shows the fields in this order, XPath first. Each property name must match the
        /// model so that the saved form deserialises into it.
        /// </summary>
        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema<SettingsModel_XPathOnMessageContext>(
            ("XPath", FieldType.textarea, "XPath", "The XPath to use on the XML in the context key for data extraction"),
            ("Key", FieldType.text, "Context key", "The name of the context key (case sensitive) the XPath uses"));

        public override string Version => BaseHelper.Version;

        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            // A blank expression or unparsable JSON throws ArgumentException; for bad JSON, the
            // parse error is kept as the inner exception.
            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new ArgumentException("Expression is empty!");
            }

            SettingsModel_XPathOnMessageContext settings;
            try
            {
                settings = JsonConvert.DeserializeObject<SettingsModel_XPathOnMessageContext>(expression);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("The expression is not valid!", ex);
            }

            // A missing key or an empty value gives an empty set rather than an error.
            if (contextProperties is not null && contextProperties.TryGetValue(settings.Key, out var xml) && !string.IsNullOrWhiteSpace(xml))
            {
                // The XML is parsed from this string alone. Repeated matches collapse in the
                // HashSet, so two elements that both hold 42 give one value.
                return XPathHelper.ExtractValuesFromString(settings.XPath, xml);
            }

            return new HashSet<string>();
        }

        public override string UpdateExpression(string expression)
        {
            // Stored expressions are returned unchanged; no conversion is applied to them.
            return expression;
        }
    }
}
