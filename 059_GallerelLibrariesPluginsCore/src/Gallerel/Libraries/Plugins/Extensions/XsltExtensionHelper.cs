/*
 * Offers three stateless helpers: one reformats a date string, one wraps a JSON array as an
 * XmlDocument, and one rewrites the From and To times inside a URL's searchJson query parameter to
 * a window around a given time.
 */
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Gallerel.Libraries.Plugins.Extensions;

public class XsltExtensionHelper
{
    public string datenow(string datetime)
    {
        // Throws on unparseable input; editSearchApiUrl catches its errors, but this method does
        // not.
        return Convert.ToDateTime(datetime).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
    }

    /// <summary>
    /// Each array element becomes a Table element under one NewDataSet root element.
    /// </summary>
    public XmlDocument jsonToXmlDocument(string tableJson)
    {
        return JsonConvert.DeserializeXmlNode("{\"Table\":" + tableJson + "}", "NewDataSet");
    }

    public string editSearchApiUrl(string searchJsonUrl, string datetime, int offset)
    {
        try
        {
            var messageReceivedDateTime = DateTime.Parse(datetime);

            // The window spans offset seconds on each side, so an offset of 30 gives a 60-second
            // range.
            var minTime = messageReceivedDateTime.AddSeconds(-offset);
            var maxTime = messageReceivedDateTime.AddSeconds(offset);

            var searchJsonUrlUri = new Uri(searchJsonUrl);

            var searchJsonUrlQueryParameters = HttpUtility.ParseQueryString(searchJsonUrlUri.Query);

            var searchJson = searchJsonUrlQueryParameters.Get("searchJson");
            // Both bounds are written as UTC in round-trip "o" format, and every match in the
            // parameter is replaced.
            searchJson = Regex.Replace(searchJson,
                "\"From\":\"(.+?)\"",
                "\"From\":\"" + minTime.ToUniversalTime().ToString("o") + "\"");
            searchJson = Regex.Replace(searchJson, "\"To\":\"(.+?)\"",
                "\"To\":\"" + maxTime.ToUniversalTime().ToString("o") + "\"");

            searchJsonUrlQueryParameters.Set("searchJson", searchJson);

            var builder = new UriBuilder(searchJsonUrlUri)
            {
                Query = searchJsonUrlQueryParameters.ToString()
            };

            return builder.ToString();
        }
        catch
        {
            // Any failure, such as an invalid URL or a missing searchJson parameter, returns this
            // text as the result instead of throwing.
            return "XsltExtensionHelper:editSearchApiUrl - An error occurred while adjusting the URL. Check input data.";
        }
    }
}
