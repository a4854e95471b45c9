/*
 * Decides which product parts are active, from a list of part names paired with integer amounts
 * that is either passed in, parsed from API collection JSON, or fetched from the settings
 * endpoint. Get hands out one shared instance kept in the app cache and fetches synchronously on a
 * miss. The IsEnabled overloads then test flag combinations against the part names present, and
 * Amount returns a part's number, or -1 when that part is not enabled.
 */
using LazyCache;
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebClientCore.Helpers;

public class GallerelFeaturesHelper
{
    public static string URL = "api/Settings/ActiveParts";
    /// <summary>
    /// A part counts as active only if its name is a key here; the stored value does not affect
    /// IsEnabled.
    /// </summary>
    Dictionary<string, int> activeParts;

    private void FromKeyValuePair(List<KeyValuePair<string, int>> activeParts)
    {
        // ToDictionary throws if the list repeats a part name.
        this.activeParts = activeParts.ToDictionary(tpl => tpl.Key, tpl => tpl.Value);
    }

    public GallerelFeaturesHelper(List<KeyValuePair<string, int>> activeParts)
    {
        FromKeyValuePair(activeParts);
    }

    public GallerelFeaturesHelper(string json)
    {
        var response = JsonConvert.DeserializeObject<ApiCollection>(json);
        // A null response or null conversion gives an empty list, so every checked feature then
        // reads as disabled.
        var data = response?.ToObject<List<KeyValuePair<string, int>>>() ?? [];
        FromKeyValuePair(data);
    }

    public static GallerelFeaturesHelper Get(IAppCache cache, GetDataService getDataService)
    {
        var cachedItem = cache.Get<GallerelFeaturesHelper>("GallerelFeaturesHelper");

        if (cachedItem != null)
        {
            return cachedItem;
        }

        // Blocks the calling thread until the async fetch completes.
        var response = getDataService.GetDataInApiCollection(URL).GetAwaiter().GetResult();
        var data = new List<KeyValuePair<string, int>>();

        if (response?.Collection != null)
        {
            data = response.ToObject<List<KeyValuePair<string, int>>>() ?? [];
        }

        var newItem = new GallerelFeaturesHelper(data);

        // Later calls reuse this instance for up to 15 minutes, so changes to the active parts are
        // not seen before it expires.
        cache.Add("GallerelFeaturesHelper", newItem, TimeSpan.FromMinutes(15));

        return newItem;
    }

    public bool IsEnabled(GallerelFeatures features)
    {
        // Every checked flag in the value needs its key. For example, Log|Monitor with only "Log"
        // present returns false. Flags not tested below never cause a false result.
        if (features.HasFlag(GallerelFeatures.Log) && !activeParts.ContainsKey("Log"))
        { return false; }

        if (features.HasFlag(GallerelFeatures.Monitor) && !activeParts.ContainsKey("Monitor"))
        { return false; }

        if (features.HasFlag(GallerelFeatures.Repository) && !activeParts.ContainsKey("Repository"))
        { return false; }

        if (features.HasFlag(GallerelFeatures.BPM) && !activeParts.ContainsKey("BPM"))
        { return false; }

        if (features.HasFlag(GallerelFeatures.Mapify) && !activeParts.ContainsKey("Mapify"))
        { return false; }

        if (features.HasFlag(GallerelFeatures.Branding) && !activeParts.ContainsKey("Branding"))
        { return false; }
        return true;
    }

    public int Amount(GallerelFeatures feature)
    {
        if (!IsEnabled(feature)) { return -1; }
        // Only single listed values match an arm. IsEnabled does not check DashboardPlugins, so
        // its key may be absent, which is why that arm uses TryGetValue.
        var result = feature switch
        {
            GallerelFeatures.Log => activeParts["Log"],
            GallerelFeatures.Monitor => activeParts["Monitor"],
            GallerelFeatures.Repository => activeParts["Repository"],
            GallerelFeatures.BPM => activeParts["BPM"],
            GallerelFeatures.Mapify => activeParts["Mapify"],
            GallerelFeatures.Branding => activeParts["Branding"],
            GallerelFeatures.DashboardPlugins => activeParts.TryGetValue("DashboardPlugins", out var plugins) ? plugins : -1,
        };
        return result;
    }

    /// <summary>
    /// Is the IntegrationManagerLight enabled?
    /// </summary>
    public bool IsEnabled(IntegrationManagerLight light)
    {
        // None passes only when IsEnabled accepts GallerelFeatures.AllBase.
        if (light == IntegrationManagerLight.None && !IsEnabled(GallerelFeatures.AllBase)) { return false; }
        if (light.HasFlag(IntegrationManagerLight.Log) && !IsEnabled(GallerelFeatures.Log)) { return false; }
        if (light.HasFlag(IntegrationManagerLight.Monitor) && !IsEnabled(GallerelFeatures.Monitor)) { return false; }
        // All five of these integration flags depend on the Repository part, not on a part of
        // their own.
        if (light.HasFlag(IntegrationManagerLight.Repository) || light.HasFlag(IntegrationManagerLight.BPM) || light.HasFlag(IntegrationManagerLight.Mapify) || light.HasFlag(IntegrationManagerLight.ServiceAccounts) || light.HasFlag(IntegrationManagerLight.Applications))
        {
            if (!IsEnabled(GallerelFeatures.Repository))
            {
                return false;
            }
        }
        return true;
    }
}
