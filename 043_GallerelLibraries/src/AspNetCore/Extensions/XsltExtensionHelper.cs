using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public class XsltExtensionHelper
{
    /// <summary>
    /// Normalises any parseable date string to "yyyy-MM-dd HH:mm:ss" using the current culture; an
    /// unparseable string throws into the transform.
    /// </summary>
    public string datenow(string datetime)
    {
        return Convert.ToDateTime(datetime).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
    }

    /// <summary>
    /// Convert JSON string into XML Document. Each element of a JSON array becomes a 'Table' element under one 'NewDataSet' root element.
    /// </summary>
    public XmlDocument jsonToXmlDocument(string tableJson)
    {
        // Wraps the JSON under a "Table" key so it has a single root; for example [1,2] becomes
        // {"Table":[1,2]}.
        XmlDocument? xmlDoc = JsonConvert.DeserializeXmlNode(string.Format("{{\"Table\":{0}}}", tableJson), "NewDataSet");
        return xmlDoc ?? new XmlDocument();
    }

    /// <summary>
    /// Adjusts the 'from' and 'to' dates in a Search API URL based on a datetime and time window offset.
    /// Used for lookup flows where the Service Relay Endpoint API provides a timestamp that needs to be
    /// wrapped into a From/To date range for the Search API query.
    /// </summary>
    /// <param name="searchJsonUrl">The base Search API URL containing searchJson query parameter (URL-encoded or plaintext).</param>
    /// <param name="datetime">The datetime from the Service Relay Endpoint API response (any valid DateTime string format).</param>
    /// <param name="offset">The time window offset in seconds. From = datetime - offset, To = datetime + offset.</param>
    /// <returns>The adjusted Search API URL with JSON-encoded searchJson parameter.</returns>
    public string editSearchApiUrl(string searchJsonUrl, string datetime, int offset)
    {
        try
        {
            // Parses with the current culture; for example 12:00:00 with offset 30 gives From
            // 11:59:30 and To 12:00:30 before conversion to UTC.
            DateTime dt = DateTime.Parse(datetime);
            DateTime fromTimestamp = dt.AddSeconds(-offset);
            DateTime toTimestamp = dt.AddSeconds(offset);

            Uri uri = new Uri(searchJsonUrl);
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            string json = query.Get("searchJson");
            if (string.IsNullOrEmpty(json))
            {
                return searchJsonUrl; // No searchJson parameter found, return original URL.
            }

            // Only the first quoted value after each "From" and "To" key is rewritten, as
            // round-trip ISO 8601 UTC.
            json = Regex.Replace(json, "\"From\":\"(.+?)\"", @"""From"":""" + fromTimestamp.ToUniversalTime().ToString("o") + @"""");
            json = Regex.Replace(json, "\"To\":\"(.+?)\"", @"""To"":""" + toTimestamp.ToUniversalTime().ToString("o") + @"""");

            query.Set("searchJson", json);

            UriBuilder uriBuilder = new UriBuilder(uri)
            {
                Query = query.ToString()
            };
            return uriBuilder.ToString();
        }
        catch
        {
            // Errors come back as a message string instead of an exception, so the stylesheet
            // output carries the text instead of failing.
            return $"XsltExtensionHelper:editSearchApiUrl - An error occurred while adjusting the URL. Check input data.";
        }
    }
}
