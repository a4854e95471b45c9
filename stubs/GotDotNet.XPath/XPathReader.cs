// Stand-in for GotDotNet.XPath (not served): a forward-only reader that stops on the elements and attributes matching an XPathCollection. It loads the document with System.Xml and evaluates each expression there, instead of matching while streaming.
using System.Xml;

namespace GotDotNet.XPath;

public class XPathReader : IDisposable
{
    // Elements and their attributes in document order, with the index after each node's subtree.
    private readonly List<(XmlNode Node, int End)> _nodes = new();
    private readonly List<HashSet<XmlNode>> _matches = new();
    private int _position = -1;

    public XPathReader(XmlReader reader, XPathCollection xpaths)
    {
        var document = new XmlDocument { XmlResolver = null };
        document.Load(reader);
        Collect(document);
        foreach (var expression in xpaths.Expressions)
            _matches.Add(new HashSet<XmlNode>((xpaths.NamespaceManager == null ? document.SelectNodes(expression) : document.SelectNodes(expression, xpaths.NamespaceManager))!.Cast<XmlNode>()));
    }

    public ReadState ReadState { get; private set; } = ReadState.Initial;

    private XmlNode Current => _nodes[_position].Node;

    public XmlNodeType NodeType => Current.NodeType;

    public string LocalName => Current.LocalName;

    public string Value => Current is XmlAttribute attribute ? attribute.Value : string.Empty;

    public bool ReadUntilMatch()
    {
        while (++_position < _nodes.Count)
            if (_matches.Any(m => m.Contains(Current)))
            {
                ReadState = ReadState.Interactive;
                return true;
            }

        ReadState = ReadState.EndOfFile;
        return false;
    }

    public bool Match(int index) => _position < _nodes.Count && _matches[index].Contains(Current);

    public string GetAttribute(string name) => Current is XmlElement element && element.HasAttribute(name) ? element.GetAttribute(name) : null;

    // Like XmlReader.ReadString: the text up to the element's first child element.
    public string ReadString()
    {
        if (Current is XmlAttribute attribute)
            return attribute.Value;

        var text = string.Empty;
        foreach (XmlNode child in Current.ChildNodes)
        {
            if (child is not XmlCharacterData || child is XmlComment)
                break;
            text += child.Value;
        }

        return text;
    }

    // Like XmlReader.ReadInnerXml: returns the content and moves past the node.
    public string ReadInnerXml()
    {
        var inner = Current is XmlAttribute attribute ? attribute.Value : Current.InnerXml;
        _position = _nodes[_position].End;
        if (_position >= _nodes.Count)
            ReadState = ReadState.EndOfFile;
        return inner;
    }

    public void Close() => ReadState = ReadState.Closed;

    public void Dispose() => Close();

    private void Collect(XmlNode parent)
    {
        foreach (XmlNode child in parent.ChildNodes)
        {
            if (child is not XmlElement element)
                continue;

            var index = _nodes.Count;
            _nodes.Add((element, 0));
            foreach (XmlAttribute attribute in element.Attributes)
                _nodes.Add((attribute, _nodes.Count + 1));
            Collect(element);
            _nodes[index] = (element, _nodes.Count);
        }
    }
}
