using GotDotNet.XPath;
using System.Text;
using System.Xml;

namespace Gallerel.Plugin.SearchField.XPath.Helpers
{
    public static class XPathHelper
    {
        /// <summary>
        /// Streams through the XML once with XPathReader and collects the non-blank value of every
        /// node matching expression: an attribute's value, an element's text.
        /// </summary>
        public static HashSet<string> ExtractValuesFromStream(string expression, Stream stream)
        {
            var values = new HashSet<string>();
            var xpaths = new XPathCollection();
            xpaths.Add(expression);

            stream.Position = 0;
            using var xmlReader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            using var reader = new XPathReader(xmlReader, xpaths);
            while (reader.ReadUntilMatch())
            {
                var value = reader.NodeType == XmlNodeType.Attribute ? reader.Value : reader.ReadString();
                if (!string.IsNullOrWhiteSpace(value))
                    values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// The same over XML held in a string, such as a context value or an XML document wrapped in
        /// an element of the body.
        /// </summary>
        public static HashSet<string> ExtractValuesFromString(string expression, string xml)
        {
            return ExtractValuesFromStream(expression, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }
    }
}
