/*
 * Recursively converts an XElement tree into nested dynamic objects. Leaf elements become trimmed
 * strings, parent elements become ExpandoObjects keyed by child name, and children that repeat the
 * first child's name become lists.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public static class XmlHelper
    {
        public static void Parse(dynamic parent, XElement node)
        {
            if (node.HasElements)
            {
                // An element counts as a list only when its first child's local name occurs more
                // than once. For example, an Items element holding two Item elements with values 1
                // and 2 gives Items.Item as the list "1", "2". In the other branch, a repeated
                // child name overwrites the earlier value.
                if (node.Elements(node.Elements().First().Name.LocalName).Count() > 1)
                {
                    //list
                    var item = new ExpandoObject();
                    var list = new List<dynamic>();
                    foreach (var element in node.Elements())
                        Parse(list, element);

                    // The list key uses the local name, while other property names use
                    // Name.ToString(), which puts any namespace in front as {ns}name.
                    AddProperty(item, node.Elements().First().Name.LocalName, list);
                    AddProperty(parent, node.Name.ToString(), item);
                }
                else
                {
                    var item = new ExpandoObject();

                    // element
                    foreach (var element in node.Elements())
                        Parse(item, element);

                    AddProperty(parent, node.Name.ToString(), item);
                }
            }
            else
            {
                AddProperty(parent, node.Name.ToString(), node.Value.Trim());
            }
        }

        /// <summary>
        /// parent must be a List&lt;dynamic&gt;, where name is ignored, or an
        /// IDictionary&lt;string, object&gt; such as ExpandoObject. For anything else, the as-cast
        /// gives null and the assignment throws NullReferenceException.
        /// </summary>
        private static void AddProperty(object parent, string name, object value)
        {
            if (parent is List<dynamic>)
            {
                (parent as List<dynamic>).Add(value);
            }
            else
            {
                (parent as IDictionary<string, object>)[name] = value;
            }
        }
    }
}
