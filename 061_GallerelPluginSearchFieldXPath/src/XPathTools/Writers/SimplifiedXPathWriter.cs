/*
 * Builds an XPath for an element or attribute by walking from the document root down to the
 * element. Each step is the element's local name, followed by the predicates that every filter
 * returns for each of its attributes. For an attribute node, /@name is added at the end.
 */
using System.Xml.Linq;

namespace Gallerel.Plugin.SearchField.XPath.XPathTools.Writers
{
    /// <summary>
    /// Writes the absolute path of a node by local names, without positions, e.g.
    /// /Order/Line[@id='2']/@qty.
    /// </summary>
    public class SimplifiedXPathWriter
    {
        private readonly IEnumerable<AttributeFilter> _filters;

        public SimplifiedXPathWriter(IEnumerable<AttributeFilter> filters)
        {
            _filters = filters;
        }

        public string Write(XObject node)
        {
            // An attribute, or any other node that is not an element, is located through its
            // parent element.
            var element = node as XElement ?? node.Parent;
            // A filter that does not take an attribute returns null, which string.Concat turns
            // into nothing; two filters that both take an attribute write its predicate twice.
            var path = string.Concat(element.AncestorsAndSelf().Reverse().Select(e =>
                "/" + e.Name.LocalName + string.Concat(e.Attributes().SelectMany(a => _filters.Select(f => f.GetPredicate(a))))));

            return node is XAttribute attribute ? $"{path}/@{attribute.Name.LocalName}" : path;
        }
    }
}
