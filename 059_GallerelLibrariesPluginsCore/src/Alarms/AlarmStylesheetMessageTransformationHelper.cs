/*
 * Renders alarm data into a message with a plugin's stylesheet and retries with a default
 * stylesheet when that fails. ApplyStylesheet converts the light stylesheet, serializes the data
 * to match its template type (XML for XSLT, JSON for Liquid) and passes both, with a format hint,
 * to StylesheetMessageTransformationHelper.TransformMessage. The main path and the fallback path
 * run the same convert-then-serialize sequence, so the payload format always matches the template.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public static class AlarmStylesheetMessageTransformationHelper
    {
        private static Stylesheet ConvertLightStylesheet(LightStylesheet lightStylesheet)
        {
            // XSLT wins when it is present. A stylesheet whose XSLT is null or empty becomes
            // Liquid, even if its Liquid text is empty too. Only Liquid templates are flagged as
            // reading JSON and rendering HTML.
            var templateType = !string.IsNullOrEmpty(lightStylesheet.XSLT) ? StylesheetTemplateType.XSLT : StylesheetTemplateType.Liquid;

            return new Stylesheet
            {
                Template = templateType == StylesheetTemplateType.XSLT ? lightStylesheet.XSLT : lightStylesheet.Liquid,
                TemplateType = templateType,
                ContentIsJson = templateType == StylesheetTemplateType.Liquid,
                RenderAsHTML = templateType == StylesheetTemplateType.Liquid,
            };
        }

        /// <summary>
        /// Returns the payload and its format hint. A template type other than XSLT or Liquid
        /// leaves the hint Unknown and returns an empty string.
        /// </summary>
        private static string ConvertContent(object dataToSend, StylesheetTemplateType templateType, out IsProbably isProbably)
        {
            isProbably = IsProbably.Other;

            if (templateType == StylesheetTemplateType.XSLT)
            {
                isProbably = IsProbably.XML;

                return ToXML(dataToSend); // Convert the data to XML.
            }

            if (templateType == StylesheetTemplateType.Liquid)
            {
                isProbably = IsProbably.JSON;

                return Newtonsoft.Json.JsonConvert.SerializeObject(dataToSend);
            }

            return string.Empty;
        }

        /// <summary>
        /// Transform the incoming message using the specified stylesheet.
        /// </summary>
        /// <param name="dataToSend">The content to transform.</param>
        /// <param name="stylesheet">The stylesheet to use.</param>
        /// <param name="defaultStylesheet">The default stylesheet that will be used if unable to use the stylesheet.</param>
        /// <param name="transformException">The possible exception that occurred.</param>
        /// <returns>The transformed message determined by the specified stylesheet.</returns>
        public static string ApplyStylesheet(object dataToSend,
            LightStylesheet stylesheet,
            LightStylesheet defaultStylesheet,
            out Exception transformException)
        {
            try
            {
                transformException = null;

                var stylesheetToUse = ConvertLightStylesheet(stylesheet);

                var content = ConvertContent(dataToSend, stylesheetToUse.TemplateType, out IsProbably isProbably);

                // An Unknown hint is turned into an exception so that it falls through to the
                // default stylesheet.
                if (isProbably == IsProbably.Other)
                {
                    throw new Exception("The provided stylesheet does not contain a valid XSLT or Liquid template.");
                }

                return StylesheetMessageTransformationHelper.TransformMessage(stylesheetToUse, content, false, isProbably);
            }
            catch (Exception exception)
            {
                // Any failure above lands here and is reported through transformException,
                // including a null stylesheet that is dereferenced while converting. This path has
                // no handler of its own, so a failure with the default stylesheet goes to the
                // caller.
                transformException = exception;

                var stylesheetToUse = ConvertLightStylesheet(defaultStylesheet);

                var content = ConvertContent(dataToSend, stylesheetToUse.TemplateType, out IsProbably isProbably);

                return StylesheetMessageTransformationHelper.TransformMessage(stylesheetToUse, content, false, isProbably);
            }
        }

        /// <summary>
        /// Serialize objects to XML strings.
        /// </summary>
        /// <param name="data">
        /// Object to serialize to XML.
        /// </param>
        /// <returns>
        /// XML string
        /// </returns>
        public static string ToXML(object data)
        {
            using (var ms = new MemoryStream())
            {
                // Serializes by runtime type, so each model's XmlRoot name is used. Null data
                // throws here.
                var xs = new XmlSerializer(data.GetType());

                xs.Serialize(ms, data);
                // Rewinds after writing; otherwise ReadToEnd would start at the end and return an
                // empty string.
                ms.Position = 0;

                return new StreamReader(ms).ReadToEnd();
            }
        }
    }
}
