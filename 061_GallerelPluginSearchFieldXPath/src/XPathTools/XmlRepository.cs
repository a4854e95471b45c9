using System.Xml;
using System.Xml.Linq;

namespace Gallerel.Plugin.SearchField.XPath.XPathTools
{
    /// <summary>
    /// Holds a document loaded with line information, so a position selected in the body (line and
    /// character, 1-based as IXmlLineInfo counts them) can be mapped back to its node.
    /// </summary>
    public class XmlRepository
    {
        private XDocument _document;
        private XObject _selected;

        public void LoadXml(Stream xml, string baseUri)
        {
            xml.Position = 0;
            using var reader = XmlReader.Create(xml, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }, baseUri);
            _document = XDocument.Load(reader, LoadOptions.SetLineInfo);
        }

        public XElement GetRootElement() => _document.Root;

        /// <summary>
        /// The last element that starts at or before the position.
        /// </summary>
        public XElement GetElement(XElement rootElement, int line, int character)
        {
            return rootElement.DescendantsAndSelf().LastOrDefault(e => StartsBefore(e, line, character));
        }

        /// <summary>
        /// The last attribute of the element that starts on the line at or before the character.
        /// </summary>
        public XAttribute GetAttribute(XElement element, int line, int character)
        {
            return element?.Attributes().LastOrDefault(a => ((IXmlLineInfo)a).LineNumber == line && StartsBefore(a, line, character));
        }

        public void SetSelected(XObject node) => _selected = node;

        public XObject GetSelected() => _selected;

        private static bool StartsBefore(IXmlLineInfo node, int line, int character)
        {
            return node.LineNumber < line || (node.LineNumber == line && node.LinePosition <= character);
        }
    }
}
