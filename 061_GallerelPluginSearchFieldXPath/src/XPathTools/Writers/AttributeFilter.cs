using System.Xml.Linq;

namespace Gallerel.Plugin.SearchField.XPath.XPathTools.Writers
{
    /// <summary>
    /// Decides which attributes an XPath writer adds as predicates.
    /// </summary>
    public class AttributeFilter
    {
        private readonly List<XPathSetting> _settings;

        public AttributeFilter(List<XPathSetting> settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// "[@name='value']" for an attribute a setting names, "[@name='']" when a setting has an
        /// empty name, or null when no setting takes the attribute.
        /// </summary>
        public string GetPredicate(XAttribute attribute)
        {
            var setting = _settings.FirstOrDefault(s => s.AttributeName == string.Empty || s.AttributeName == attribute.Name.LocalName);
            if (setting == null || attribute.IsNamespaceDeclaration)
                return null;

            return $"[@{attribute.Name.LocalName}='{(setting.AttributeName == string.Empty ? string.Empty : attribute.Value)}']";
        }
    }
}
