/*
 * Runs an XPath expression against an XML string and passes each match to AddIfNotEmpty on an
 * ExtractedValues result. Both methods strip a byte order mark and ignore DTDs.
 * ReaderExtractValuesFromStream streams through the document once with an XPathReader and tests
 * each '|' alternative at every matched node. ExtractValuesFromStream parses the text twice: once
 * to read the namespace prefixes in scope at the first element, and once into an XPathDocument
 * where the whole expression is selected with those prefixes.
 */
using GotDotNet.XPath;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Plugin.SearchField.Formula.Extensions;

using System.Xml;
using System.Xml.XPath;

namespace Gallerel.Plugin.SearchField.Formula.Extractor.Helper;

/// <summary>
/// XPathHelper
/// </summary>
public class XPathHelper
{
    internal static ExtractedValues ReaderExtractValuesFromStream(string expression, string data, bool treatXmlAsString)
    {
		if (string.IsNullOrWhiteSpace(expression)) throw new ArgumentException("The Expression for the XPath is empty!");

		var result = new ExtractedValues();

        try
        {
            // Prepare XPaths
            var list = new XPathCollection();

            // Each '|' alternative becomes its own indexed entry, so Match(i) can tell which one
            // hit the current node; "a/b|c" gives indices 0 and 1.
            foreach (var xpath in expression.Split('|'))
                list.Add(xpath);

            // Parse, save and free up memory.
            XmlReaderSettings readerSettings = new() { DtdProcessing = DtdProcessing.Ignore };
            using StringReader reader = new(data.RemoveBom());
            using XmlReader reader2 = XmlReader.Create(reader, readerSettings);
            using XPathReader xpathReader = new(reader2, list);
            while (xpathReader.ReadState != System.Xml.ReadState.EndOfFile)
                if (xpathReader.ReadUntilMatch())
                    for (int i = 0; i < list.Count; i++)
                        if (xpathReader.Match(i))
                        {
                            string value = string.Empty;

                            if (treatXmlAsString)
                            {
                                // ReadInnerXml moves the reader forward, so the loop keeps
                                // collecting inner markup while the node still matches i and is
                                // neither an end element nor the end of file.
                                while (xpathReader.Match(i) && xpathReader.NodeType != XmlNodeType.EndElement && xpathReader.ReadState != System.Xml.ReadState.EndOfFile)
                                {
                                    value = xpathReader.ReadInnerXml();
                                    result.AddIfNotEmpty(value);
                                }
                            }
                            else
                            {
                                // Attributes yield their value directly, while other matched nodes
                                // are read with ReadString.
                                if (xpathReader.NodeType == XmlNodeType.Attribute)
                                    value = $"{xpathReader.Value}";
                                else
                                    value = xpathReader.ReadString();

                                result.AddIfNotEmpty(value);
                            }
                        }
            xpathReader.Close();
            reader2.Close();
        }
        catch
        {
            throw;
        }

        return result;
    }

    internal static ExtractedValues ExtractValuesFromStream(string expression, string data)
    {
        if (string.IsNullOrWhiteSpace(expression)) throw new System.ArgumentException("The Expression for the XPath is empty!");

        var result = new ExtractedValues();
        var body = data.RemoveBom();

        //
        // Prepare XmlReader
        //
        XmlDocument doc = new ();
        // With a null resolver, loading does not resolve external references.
        doc.XmlResolver = null;
        using StringReader reader = new(body);
		XmlReaderSettings settings = new() { DtdProcessing = DtdProcessing.Ignore, 
                                             XmlResolver = null };

		using XmlReader xmlReader = XmlReader.Create(reader, settings);
        doc.Load(xmlReader);

        XPathNavigator nav = doc.CreateNavigator();
        // Moving to the first element means only namespaces in scope there are registered, so
        // prefixes declared first on deeper elements are not added.
        _ = nav.MoveToFollowing(XPathNodeType.Element);

        XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
        IDictionary<string, string>? namespaces = nav.GetNamespacesInScope(XmlNamespaceScope.All);
        if (namespaces is not null) foreach (string key in namespaces.Keys)
                nsmgr.AddNamespace(key, namespaces[key]);

		using StringReader reader1 = new(body);
		using XmlReader xmlReader1 = XmlReader.Create(reader1, settings);
		// The body is parsed again into an XPathDocument, which is what the expression is
		// evaluated against; the XmlDocument only supplies prefixes.
		XPathDocument xPathDocument = new XPathDocument(xmlReader1);

		var xDoc = xPathDocument.CreateNavigator();
        // Compiling first makes a malformed expression throw before Select runs.
        _ = xDoc.Compile(expression);
        XPathNodeIterator? childIterator = xDoc.Select(expression, nsmgr);

		while (childIterator.MoveNext())
		{
			XPathNavigator xNav = childIterator.Current!;

			var value = string.Empty;

			switch (xNav.NodeType)
			{
				// Attribute and text nodes give their value. Every other node gives its inner markup, so
				// elements keep child tags.
				case XPathNodeType.Attribute:
				case XPathNodeType.Text:
					value = $"{xNav.Value}";
					break;

				default:
					value = xNav.InnerXml;
					break;
			}

			result.AddIfNotEmpty(value);
		}

		return result;
    }
}
