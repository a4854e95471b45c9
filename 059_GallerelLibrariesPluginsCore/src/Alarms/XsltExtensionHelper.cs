namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    using System;
    using System.Xml;
    using Newtonsoft.Json;

    public class XsltExtensionHelper
    {
        public string datenow(string datetime)
        {
            // Parsing uses the current culture, so the same input can give different dates by
            // locale; quoted separators keep output fixed.
            return System.Convert.ToDateTime(datetime).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
        }

        public XmlDocument jsonToXmlDocument(string tableJson)
        {
            // Wrapping under one "Table" property gives the XML a single root element, as
            // DeserializeXmlNode requires.
            return JsonConvert.DeserializeXmlNode("{\"Table\":" + tableJson + "}");
        }
    }
}
