/*
 * Fetches a log view definition and its display fields from the Log View API and keeps each in a
 * cache under its own request URL, so repeated calls within the cache lifetime skip the HTTP
 * request. Both URLs are derived from the view's search URI and its LogViewId, which FixUri sets
 * when the URI carries a logviewid parameter.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Cache = Gallerel.Libraries.Api.Extensions.Cache;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    public static class LogViewHelper
    {
        public static LogView GetLogView(IBaseView baseView)
        {
            string logContextApiURI = baseView.URI.Split(new[] { "/api/" }, StringSplitOptions.RemoveEmptyEntries)[0] + "/api/logviews/" + baseView.LogViewId;

            var cache = new Cache();
            var cacheItem = (LogView)cache.Get(logContextApiURI);

            if (cacheItem == null)
            {
                using (var webClient = NonEventsHelper.CreateWebClient(baseView, logContextApiURI))
                {
                    ApiResponse response = new ApiResponse
                    {
                        Body = webClient.DownloadString(logContextApiURI),
                    };

                    var jsonApiResponseBody = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                    var data = jsonApiResponseBody.ToObject<LogView>();

                    // The first element of the collection's version is parsed as an integer.
                    // Version 7 or later forces GroupByLazyLoading on, whatever the response said.
                    var version = int.Parse(jsonApiResponseBody.Collection.Version.First().ToString());

                    if (version >= 7)
                    {
                        data.GroupByLazyLoading = true;
                    }

                    // The adjusted object is the one that gets cached, so later cache hits also
                    // carry the forced lazy-loading flag.
                    cache.Add(logContextApiURI, data, CachePriority.Default, 60.0D);
                    cacheItem = data;
                }
            }

            return cacheItem;
        }

        public static List<DisplayField> GetLogViewFields(IBaseView baseView)
        {
            // This URL spells "LogViews" differently from GetLogView, but it is cached under its
            // own key anyway, so the two entries never share a cache key.
            var logContextApiFieldsURI = baseView.URI.Split(new[] { "/api/" }, StringSplitOptions.RemoveEmptyEntries)[0] + "/api/LogViews/" + baseView.LogViewId + "/Fields";
            var cache = new Cache();
            var cacheItem = (List<DisplayField>)cache.Get(logContextApiFieldsURI);

            if (cacheItem == null)
            {
                using (var webClient = NonEventsHelper.CreateWebClient(baseView, logContextApiFieldsURI))
                {
                    var response = new ApiResponse
                    {
                        Body = webClient.DownloadString(logContextApiFieldsURI),
                    };

                    var jsonApiResponseBody = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                    var data = jsonApiResponseBody.ToObject<List<DisplayField>>();

                    cache.Add(logContextApiFieldsURI, data, CachePriority.Default, 60.0D);

                    cacheItem = data;
                }
            }

            return cacheItem;
        }
    }
}
