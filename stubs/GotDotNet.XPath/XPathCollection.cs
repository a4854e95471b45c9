// Stand-in for GotDotNet.XPath (not served): the list of XPath expressions an XPathReader matches; Add returns the index Match takes.
namespace GotDotNet.XPath;

public class XPathCollection
{
    internal readonly List<string> Expressions = new();

    public int Count => Expressions.Count;

    public int Add(string expression)
    {
        Expressions.Add(expression);
        return Expressions.Count - 1;
    }
}
