/*
 * Serves an authenticated GET endpoint that turns a free-text query into a list of navigation
 * results for the web client. The query is URL-escaped and sent as a filter to the log view and
 * monitor view API collections through GetDataService. Each returned view becomes a SearchItem
 * that links to its page under the request's base URI. A Log or Monitor section entry is placed
 * before its views when any view matched or when the section name contains the query. Feature
 * state comes from GallerelFeaturesHelper, read through the injected cache, and any exception is
 * logged and answered with status 500.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Search;

namespace Gallerel.WebClientCore.ApiControllers
{
    [Microsoft.AspNetCore.Mvc.ApiController]
    [Authorize(Policy = "Authenticated")]
    public class SearchController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        private readonly Microsoft.Extensions.Logging.ILogger<SearchController> _logger;
        /// <summary>
        /// The cache is used only by passing it to GallerelFeaturesHelper.Get.
        /// </summary>
        private readonly LazyCache.IAppCache _cache;        
        /// <summary>
        /// Used both to read feature state and to fetch the view collections.
        /// </summary>
        private readonly Gallerel.Libraries.Authorization.Services.GetDataService _getDataService;

        public SearchController(Microsoft.Extensions.Logging.ILogger<SearchController> logger, IAppCache cache, Gallerel.Libraries.Authorization.Services.GetDataService getDataService)
        {
            this._logger = logger;
            this._cache = cache;
            this._getDataService = getDataService;
        }

        [HttpGet]
        [Route("localApi/Search")]
        public async Task<ActionResult<List<SearchItem>>> Get(string q)
        {
            try
            {
                var searchItems = new List<SearchItem>();

                // A null, empty or whitespace query returns 200 with an empty list and makes no
                // API calls.
                if(string.IsNullOrWhiteSpace(q))
                {
                    return Ok(searchItems);
                }

                GallerelFeaturesHelper activeParts = GallerelFeaturesHelper.Get(_cache, _getDataService);
                // Base URI of the current request, used as the prefix of every result Uri.
                var webClientUrl = this.HttpContext.GetBaseRequestUri();
                // Escaping keeps the query from breaking the query string: for example, "a&b c"
                // becomes "a%26b%20c".
                var filter = Uri.EscapeDataString(q);

                // This block runs only when IsEnabled returns false for Log.
                if (!activeParts.IsEnabled(GallerelFeatures.Log))
                {
                    //Search LogViews;
                    var searchItemsLog = new List<SearchItem>();
                    var json = await _getDataService.GetDataInApiCollection($"api/LogViews?includeDeleted=false&numberOfItems=-1&page=-1&filter={filter}&byRole=true");       
                    var resultLogViews = json.ToObject<List<LogView>>();
               
                    foreach (var item in resultLogViews)
                    {
                        searchItemsLog.Add(new SearchItem
                        {
                            Result = item.Name,
                            Description = item.Description,
                            Uri = $"{webClientUrl}/Log/LogView/{item.LogViewId}",
                            Type = "LogView"
                            
                        });                        
                    }

                    // This is a substring test of the query inside the word: q "LO" lowers to
                    // "lo", which "log" contains, so the Log entry appears even with no matching
                    // views, while q "logs" needs at least one matching view.
                    if (searchItemsLog.Any() || "log".Contains(q.ToLower()))
                    {
                        searchItems.Add(new SearchItem
                        {
                            Result = "Log",
                            Description = "Search for events/messages",
                            Uri = $"{webClientUrl}/Log",
                            Type = "Log"
                        });

                        // The views are added after their section entry and only when this
                        // condition holds.
                        searchItems.AddRange(searchItemsLog);
                    }
                }


                if (!activeParts.IsEnabled(GallerelFeatures.Monitor))
                {                                       
                    // Despite its name, this list collects monitor view items.
                    var searchItemsLog = new List<SearchItem>();
                    var json = await _getDataService.GetDataInApiCollection($"api/MonitorViews?includeDeleted=false&numberOfItems=-1&page=-1&filter={filter}&byRole=true");
                    var results = json.ToObject<List<MonitorView>>();

                    foreach (var item in results)
                    {
                        searchItemsLog.Add(new SearchItem
                        {
                            Result = item.Name,
                            Description = item.Description,
                            Uri = $"{webClientUrl}/Monitor/MonitorView/{item.MonitorViewId}",
                            Type = "MonitorView"

                        });
                    }

                    // The same rule as for Log applies: q "Mon" shows the Monitor entry with no
                    // matches, while q "monitors" does not.
                    if (searchItemsLog.Any() || "monitor".Contains(q.ToLower()))
                    {
                        searchItems.Add(new SearchItem
                        {
                            Result = "Monitor",
                            Description = "Status of your monitored resources",
                            Uri = $"{webClientUrl}/Monitor",
                            Type = "Monitor"
                        });

                        searchItems.AddRange(searchItemsLog);
                    }
                }

                // Log results come first, then Monitor results, each section entry ahead of its
                // views.
                return Ok(searchItems);
            }
            catch (Exception ex)
            {
                // The query is passed through LogHelper.CleanString before it is logged.
                this._logger.LogError(ex, "Failed to search for '{SearchQuery}'", LogHelper.CleanString(q));

                return StatusCode(500, "Failed to search for '{SearchQuery}'");
            }
        }

    }
}
