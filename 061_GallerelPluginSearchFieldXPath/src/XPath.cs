/*
 * Extracts values from a message body with an XPath expression and suggests XPath expressions for
 * a position the user selected in an XML body. ExtractValuesFromEvent checks its inputs and passes
 * the expression and stream to XPathHelper. ResolveExpressions loads the body into an
 * XmlRepository, locates the element and attribute at the selection's start line and character,
 * and writes simplified XPaths for that node. Neither method reads the context properties.
 */
using Gallerel.Libraries.Plugins.Core;
using Gallerel.Libraries.Plugins.Exceptions;
using Gallerel.Plugin.SearchField.XPath.Helpers;
using Gallerel.Plugin.SearchField.XPath.XPathTools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Gallerel.Plugin.SearchField.XPath.XPathTools.Writers;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;

namespace Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes
{
    public class XPath : Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.SearchFieldContextBodyResolverExpressionType
    {
        public override Guid PluginGUID
        {
            get
            {
                return Guid.Parse("3DD05AFC-9C84-46BC-93F0-30FEC6E946C0");
            }
        }

        public override string Name
        {
            get
            {
                return "XPath";
            }
        }

        public override string Description
        {
            get
            {
				return "Extracts a value from a message using an Xpath. This extractor uses a high performance read-only fast forward only stream reader. Not all types of XPaths can be evaluated.";
            }
        }

        public override string WebSite
        {
            get
            {
                return "https://www.vendor.example/";
            }
        }

        // No settings.
        public override string SettingsSchema
        {
            get
            {
                return null;
            }
        }

        public override string Version
        {
            get
            {
                // The version is taken from BaseHelper rather than fixed here, so it follows
                // whatever that helper reports.
                return BaseHelper.Version;
            }
        }

        // Extracts value from stream (body/context) with the expression.
        public override HashSet<string> ExtractValuesFromEvent(string expression, IDictionary<string, string> contextProperties, Stream bodyStream)
        {
            // A null or empty expression throws before the body is checked, so an empty expression
            // fails even when there is no body.
            if (string.IsNullOrEmpty(expression))
            {
                throw new ArgumentException("Expression is empty!");
            }

            // No body, no value!
            if (bodyStream == null)
            {
                // A missing body yields null rather than an empty set, so callers must handle null
                // as well as an empty result.
                return null;
            }

            try
            {
                return XPathHelper.ExtractValuesFromStream(expression, bodyStream);
            }
            catch (FileNotFoundException fnfe)
            {
                // Only FileNotFoundException is translated, wrapped as the inner exception of a
                // PluginLoadReferenceException.
                throw new PluginLoadReferenceException("Cloud not load XPathReader.dll", fnfe);
            }
            catch (Exception)
            {
                // Any other exception is rethrown with a bare throw, which keeps its original
                // stack trace.
                throw;
            }
        }

        public override HashSet<string> ResolveExpressions(
            IDictionary<string, string> contextProperties,
            Stream bodyStream,
            InputSelection bodyInputSelection,
            string contextKeySelected,
            InputSelection contextInputSelection)
        {
            // Unlike ExtractValuesFromEvent, a missing body here throws rather than returning
            // null; contextKeySelected and contextInputSelection are not used.
            if (bodyStream == null)
            {
                throw new ArgumentException("Body is missing!");
            }

            if (bodyInputSelection == null)
            {
                throw new ArgumentException("No selection for the body is set!");
            }

            // Build a proper xml repsoitory...
            var bodyXmlRepository = new XmlRepository();
            // The repository must be loaded before the root element and the selection can be
            // looked up.
            bodyXmlRepository.LoadXml(bodyStream, null);

            // We've got a selection, traverse the repository...
            var rootElement = bodyXmlRepository.GetRootElement();
            // Get element
            var selectedElement = bodyXmlRepository.GetElement(rootElement, bodyInputSelection.StartLine, bodyInputSelection.StartChar);
            // Get attribute
            var selectedAttribute = bodyXmlRepository.GetAttribute(selectedElement, bodyInputSelection.StartLine, bodyInputSelection.StartChar);

            // Set what is selected, the attribute overrides the element
            bodyXmlRepository.SetSelected(selectedAttribute ?? (XObject)selectedElement);

            // This can be null when nothing sits at the selection's start position, in which case
            // an empty set is returned.
            var xmlNodeSelected = bodyXmlRepository.GetSelected();

            // A HashSet is used, so if both writers produce the same path string, only one value
            // is kept.
            HashSet<string> values = new HashSet<string>();

            if (xmlNodeSelected != null)
            {
                // Always add a simplfiedXPath without attributes
                values.Add(new SimplifiedXPathWriter(new[] { new AttributeFilter(new List<XPathSetting>()) }).Write(xmlNodeSelected));

                // Always try with empty attribute values (on updater, so user can see & select a blank atribute, and add actual value themselves)
                var settings = new List<XPathSetting> { new XPathSetting { AttributeName = string.Empty } };
                values.Add(new SimplifiedXPathWriter(new[] { new AttributeFilter(settings) }).Write(xmlNodeSelected));
            }

            // Holds zero, one or two XPath strings, depending on whether a node was selected and
            // whether the two written paths differ.
            return values;
        }


        /// <summary>
        /// Upgrade current expression.
        /// </summary>
        /// <param name="expression">Current expression.</param>
        /// <returns>The expression.</returns>
        public override string UpdateExpression(string expression)
        {
           // Expressions are returned unchanged, null included, so no upgrade is applied.
           return expression;
        }
    }
}
