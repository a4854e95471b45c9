/*
 * Pulls strings out of a message body in two XPath passes, configured by an expression that is the
 * JSON form of SettingsModel_XPathOnWrappedXPath. ExtractValuesFromEvent checks its inputs,
 * deserialises the settings and runs XPath over the body stream through XPathHelper. It then runs
 * XPathOnWrapped over each string that pass returns and unions every result into one set. The
 * context properties are never read, and UpdateExpression hands the expression back unchanged.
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
    public class SettingsModel_XPathOnWrappedXPath
    {
        public string XPath { get; set; }

        public string XPathOnWrapped { get; set; }
    }

    /// <summary>
    /// XPath selects elements whose text is itself an XML document (escaped or in CDATA);
    /// XPathOnWrapped is run over each one and the results are merged into one set.
    /// </summary>
    public class XPathOnWrappedXPath : SearchFieldContextBodyExpressionType
    {
        public override Guid PluginGUID => Guid.Parse("D6616BAC-17F0-4BD5-8176-EF07D32D2041");

        public override string Name => "XPath on wrapped XPath";

        public override string Description => "Extracts data with an XPath from an XML document wrapped in an element of the message, which is found with an XPath";

        public override string WebSite => "https://www.vendor.example/";

        public override string SettingsSchema => SchemaJsonHelper.GetSettingsSchema<SettingsModel_XPathOnWrappedXPath>(
            ("XPath", FieldType.text, "XPath", "XPath to the element holding the wrapped XML"),
            ("XPathOnWrapped", FieldType.text, "XPath on wrapped XML", "XPath expression used to extract data from the inner XML"));

        public override string Version => BaseHelper.Version;

        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            // A blank or whitespace-only expression is rejected before any JSON parsing is tried.
            if (string.IsNullOrWhiteSpace(expression))
            {
                throw new ArgumentException("Expression is empty!");
            }

            if (bodyStream == null)
            {
                throw new ArgumentException("Message data is null!");
            }

            SettingsModel_XPathOnWrappedXPath settings;
            // Any deserialisation failure is rethrown as ArgumentException with the parser's
            // exception inside, so callers see one exception type for a bad expression.
            try
            {
                settings = JsonConvert.DeserializeObject<SettingsModel_XPathOnWrappedXPath>(expression);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("The expression is not valid!", ex);
            }

            // A set merges duplicates across wrapped documents: if two of them both yield "A", the
            // result holds "A" once.
            var values = new HashSet<string>();
            // Only this outer pass reads the stream; each inner pass works on a string the outer
            // pass returned.
            foreach (var wrapped in XPathHelper.ExtractValuesFromStream(settings.XPath, bodyStream))
            {
                values.UnionWith(XPathHelper.ExtractValuesFromString(settings.XPathOnWrapped, wrapped));
            }

            return values;
        }

        public override string UpdateExpression(string expression)
        {
            return expression;
        }
    }
}
