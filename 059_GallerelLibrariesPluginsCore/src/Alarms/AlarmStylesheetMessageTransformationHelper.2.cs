/*
 * Renders an alarm model through a light stylesheet. The stylesheet becomes a Stylesheet, the data
 * is serialized to XML for XSLT or to JSON for Liquid, and StylesheetMessageTransformationHelper
 * produces the text. If any step of the first attempt throws, ApplyStylesheet repeats the steps
 * with the default stylesheet and reports the first error through its out parameter.
 */
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config;
using System;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public static class AlarmStylesheetMessageTransformationHelper
    {
        private static Stylesheet ConvertLightStylesheet(LightStylesheet lightStylesheet)
        {
            // A non-empty XSLT template takes priority; otherwise Liquid is used, so XSLT "" with
            // Liquid "{{ x }}" gives a Liquid stylesheet.
            StylesheetTemplateType templateType = !string.IsNullOrEmpty(lightStylesheet.XSLT) ? StylesheetTemplateType.XSLT : StylesheetTemplateType.Liquid;

            // Liquid templates read JSON input and render as HTML; XSLT templates get neither
            // flag.
            var result = new Stylesheet
            {
                Template = templateType == StylesheetTemplateType.XSLT ? lightStylesheet.XSLT : lightStylesheet.Liquid,
                TemplateType = templateType,
                ContentIsJson = templateType == StylesheetTemplateType.Liquid,
                RenderAsHTML  = templateType == StylesheetTemplateType.Liquid
            };

            return result;
        }

        private static string ConvertContent(object dataToSend, StylesheetTemplateType templateType, out IsProbably isProbably)
        {
            isProbably = IsProbably.No;

            // XSLT receives the XmlSerializer output of ToXML and Liquid receives Json.NET output;
            // the out flag tells the transformer which format to expect.
            if (templateType == StylesheetTemplateType.XSLT)
            {
                isProbably = IsProbably.XML;
                return ToXML(dataToSend);
            }

            if (templateType == StylesheetTemplateType.Liquid)
            {
                isProbably = IsProbably.JSON;
                return JsonConvert.SerializeObject(dataToSend);
            }

            return string.Empty;
        }

        public static string ApplyStylesheet(object dataToSend, LightStylesheet stylesheet, LightStylesheet defaultStylesheet, out Exception transformException)
        {
            try
            {
                transformException = null;

                Stylesheet item = ConvertLightStylesheet(stylesheet);
                var transformContent = ConvertContent(dataToSend, item.TemplateType, out IsProbably isProbably);

                if(isProbably == IsProbably.No)
                    throw new Exception("The provided stylesheet does not contain a valid XSLT or Liquid template.");

                return StylesheetMessageTransformationHelper.TransformMessage(item, transformContent, probably: isProbably);
            }
            catch (Exception transformError)
            {
                // The default stylesheet gets the same data; an exception thrown here is not
                // caught and reaches the caller.
                transformException = transformError;

                Stylesheet defaultItem = ConvertLightStylesheet(defaultStylesheet);
                var transformContent = ConvertContent(dataToSend, defaultItem.TemplateType, out IsProbably isProbably);

                return StylesheetMessageTransformationHelper.TransformMessage(defaultItem, transformContent, probably: isProbably);
            }
        }

        public static string ToXML(object data)
        {
            // Serializes into a memory stream and reads it back as text; Position is reset so the
            // reader starts at the beginning.
            using (var stringwriter = new System.IO.MemoryStream())
            {
                // Uses the runtime type, so derived classes serialize with their own properties; a
                // null argument throws on GetType.
                var serializer = new XmlSerializer(data.GetType());
                serializer.Serialize(stringwriter, data);
                stringwriter.Position = 0;

                var reader = new StreamReader(stringwriter);
                return reader.ReadToEnd();
            }
        }
    }
}
