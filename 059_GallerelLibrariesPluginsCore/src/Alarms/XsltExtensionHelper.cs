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
            // Each array element becomes a "Table" element under one "NewDataSet" root element, as
            // DeserializeXmlNode requires.
            return JsonConvert.DeserializeXmlNode("{\"Table\":" + tableJson + "}", "NewDataSet");
        }
    }
}
