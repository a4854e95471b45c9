/*
 * Offers small string and XML helpers shaped for use as XSLT extension functions. They reformat a
 * date, turn a JSON array into an XmlDocument, and widen the From/To time window inside a URL's
 * searchJson query value.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

using Newtonsoft.Json;

namespace Gallerel.Libraries.AspNetCore.Api;

public class XsltExtensionHelper
{
    public string datenow(string datetime)
    {
        // Parses with the current culture and writes a fixed 24-hour pattern such as "yyyy-MM-dd
        // HH:mm:ss"; text that cannot be parsed throws.
        return Convert.ToDateTime(datetime).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss");
    }

    public XmlDocument jsonToXmlDocument(string tableJson)
    {
        // Wraps the input under a single "Table" property so each array element becomes a "Table"
        // element under one "NewDataSet" root element. A null conversion result becomes an empty document.
        return JsonConvert.DeserializeXmlNode("{\"Table\":" + tableJson + "}", "NewDataSet") ?? new XmlDocument();
    }

    /// <summary>
    /// Edits the start and end date in the search API URL by subtracting and adding the specified offset.
    /// </summary>
    /// <param name="searchJsonUrl">The search JSON URL.</param>
    /// <param name="datetime">The datetime.</param>
    /// <param name="offset">The offset.</param>
    /// <returns></returns>
    public string editSearchApiUrl(string searchJsonUrl, string datetime, int offset)
    {
        try
        {
            DateTime receivedDate = DateTime.Parse(datetime);
            // With offset 60, From becomes the received time minus 60 seconds and To becomes the
            // received time plus 60 seconds.
            DateTime fromDate = receivedDate.AddSeconds(-offset);
            DateTime toDate = receivedDate.AddSeconds(offset);

            Uri uri = new(searchJsonUrl);

            NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);
            string? searchJsonParam = queryParams.Get("searchJson");
            if (string.IsNullOrEmpty(searchJsonParam))
            {
                return searchJsonUrl;
            }

            // Regex.Replace rewrites every "From" match, not just the first. The times go out as
            // UTC in round-trip "o" form, and a parsed time with no zone is treated as local
            // before conversion.
            searchJsonParam = Regex.Replace(
                searchJsonParam,
                "\"From\":\"(.+?)\"",
                $"\"From\":\"{fromDate.ToUniversalTime().ToString("o")}\"");

            searchJsonParam = Regex.Replace(
                searchJsonParam,
                "\"To\":\"(.+?)\"",
                $"\"To\":\"{toDate.ToUniversalTime().ToString("o")}\"");

            queryParams.Set("searchJson", searchJsonParam);

            // The collection's ToString re-encodes every query value, so the edited JSON is
            // escaped again in the rebuilt URL.
            UriBuilder uriBuilder = new(uri)
            {
                Query = queryParams.ToString()
            };

            return uriBuilder.ToString();
        }
        catch
        { 
            // Any failure returns this message in place of a URL, so the caller receives text
            // instead of an exception.
            return "XsltExtensionHelper:editSearchApiUrl - An error occurred while adjusting the URL. Check input data.";
        }
    }
}
