// Stand-in for GotDotNet.XPath (not served): the list of XPath expressions an XPathReader matches; Add returns the index Match takes.
namespace GotDotNet.XPath;

public class XPathCollection
{
    internal readonly List<string> Expressions = new();

    public XPathCollection()
    {
    }

    // Resolves the prefixes the expressions use.
    public XPathCollection(System.Xml.XmlNamespaceManager namespaceManager) => NamespaceManager = namespaceManager;

    public System.Xml.XmlNamespaceManager? NamespaceManager { get; }

    public int Count => Expressions.Count;

    public int Add(string expression)
    {
        Expressions.Add(expression);
        return Expressions.Count - 1;
    }
}
