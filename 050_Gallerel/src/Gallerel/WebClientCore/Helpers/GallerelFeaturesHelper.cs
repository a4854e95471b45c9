/*
 * Holds the licensed product parts as a map from name to amount and answers feature checks against
 * it. Instances are built either from a key-value list or from API collection JSON. Get returns an
 * instance cached for fifteen minutes and loads the list from the settings endpoint on a cache
 * miss. A feature counts as enabled when its name is present as a key, whatever its number; only
 * Amount and the domain limit read the numbers. IsEnabled requires every flag and IsAnyEnabled any
 * single one, while the older-permission overload maps those flags onto these checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LazyCache;

using Microsoft.AspNetCore.Http;

using Newtonsoft.Json;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Permissions = Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebClientCore.Helpers
{
    /// <summary>
    /// From the Api '/Settings/ActiveParts'
    /// </summary>
    public class GallerelFeaturesHelper
    {
        public static string URL = "api/Settings/ActiveParts";

        /// <summary>
        /// Keyed by part name; set once in a constructor and only read afterwards.
        /// </summary>
        private Dictionary<string, int> activeParts;


        /// <summary>
        /// Value that AreDomainsLicensed passes to IsAnyEnabled, so each single-bit enum member it
        /// contains is checked on its own.
        /// </summary>
        public const GallerelFeatures DomainLicences = (GallerelFeatures)24;

        /// <summary>
        /// ToDictionary throws if the list repeats a key, so duplicate part names make construction
        /// fail.
        /// </summary>
        private void FromKeyValuePair(List<KeyValuePair<string, int>> activeParts)
        {
            this.activeParts = activeParts.ToDictionary(tpl => tpl.Key, tpl => tpl.Value);
        }

        public GallerelFeaturesHelper(List<KeyValuePair<string, int>> activeParts)
        {
            this.FromKeyValuePair(activeParts);
        }

        /// <summary>
        /// A null result from deserializing or converting becomes an empty list, giving a helper
        /// with no parts enabled.
        /// </summary>
        public GallerelFeaturesHelper(string json)
        {
            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(json);

            var collection = apiCollection?.ToObject<List<KeyValuePair<string, int>>>() ?? [];

            this.FromKeyValuePair(collection);
        }

        /// <summary>
        /// Blocks on the API call only when the cache holds no helper. An absent collection still
        /// caches an empty helper, so every listed feature reads as disabled until the fifteen
        /// minutes pass.
        /// </summary>
        public static GallerelFeaturesHelper Get(IAppCache cache, GetDataService getDataService)
        {
            var helper = cache.Get<GallerelFeaturesHelper>("GallerelFeaturesHelper");

            if (helper != null)
            {
                return helper;
            }

            //Fill in the active modules
            var activeModules = getDataService.GetDataInApiCollection(URL).GetAwaiter().GetResult();

            var collection = new List<KeyValuePair<string, int>>();

            if (activeModules?.Collection != null)
            {
                collection = activeModules.ToObject<List<KeyValuePair<string, int>>>() ?? [];
            }

            var toCache = new GallerelFeaturesHelper(collection);

            cache.Add("GallerelFeaturesHelper", toCache, System.TimeSpan.FromMinutes(15));

            return toCache;
        }

        /// <summary>
        /// Returns false at the first requested flag whose part name is missing; a value holding
        /// none of the seven checked flags returns true. Example: Log|Monitor with only "Log"
        /// present fails at the Monitor check.
        /// </summary>
        public bool IsEnabled(GallerelFeatures features)
        {
            // Check if each flag is enabled individually
            if (features.HasFlag(GallerelFeatures.Log) && !this.activeParts.ContainsKey("Log"))
            {
                return false;
            }

            if (features.HasFlag(GallerelFeatures.Monitor) && !this.activeParts.ContainsKey("Monitor"))
            {
                return false;
            }

            if (features.HasFlag(GallerelFeatures.Repository) && !this.activeParts.ContainsKey("Repository"))
            {
                return false;
            }

            if (features.HasFlag(GallerelFeatures.BPM) && !this.activeParts.ContainsKey("BPM"))
            {
                return false;
            }

            if (features.HasFlag(GallerelFeatures.Mapify) && !this.activeParts.ContainsKey("Mapify"))
            {
                return false;
            }

            if (features.HasFlag(GallerelFeatures.Branding) && !this.activeParts.ContainsKey("Branding"))
            {
                return false;
            }

            if (features.HasFlag(GallerelFeatures.DashboardPlugins) && !this.activeParts.ContainsKey("DashboardPlugins"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The filter keeps only powers of two, where flag &amp; (flag - 1) is zero, and checks
        /// each one on its own. Example: Log|BPM with only "BPM" present fails on Log and passes on
        /// BPM, so the result is true.
        /// </summary>
        public bool IsAnyEnabled(GallerelFeatures features)
        {
            // Check if any of the flags are enabled individually
            return Enum.GetValues<GallerelFeatures>()
                .Where(flag => flag != 0 && ((int)flag & ((int)flag - 1)) == 0) // Filters out composite flags (like GallerelFeatures.All)
                .Any(flag => features.HasFlag(flag) && this.IsEnabled(flag));
        }

        public bool AreDomainsLicensed()
        {
            return this.IsAnyEnabled(DomainLicences);
        }

        /// <summary>
        /// A null limit from the permission lookup becomes 0.
        /// </summary>
        public int DomainLimit()
        {
            return Permissions.ProductFeatureLicences.DomainLimit(activeParts) ?? 0;
        }

        /// <summary>
        /// Returns -1 when the feature is not enabled; otherwise returns the stored number for the
        /// listed single feature.
        /// </summary>
        public int Amount(GallerelFeatures feature)
        {
            if (!this.IsEnabled(feature))
            {
                return -1;
            }

            return feature switch
            {
                GallerelFeatures.Log => this.activeParts["Log"],
                GallerelFeatures.Monitor => this.activeParts["Monitor"],
                GallerelFeatures.Repository => this.activeParts["Repository"],
                GallerelFeatures.BPM => this.activeParts["BPM"],
                GallerelFeatures.Mapify => this.activeParts["Mapify"],
                GallerelFeatures.Branding => this.activeParts["Branding"],
                GallerelFeatures.DashboardPlugins => this.activeParts["DashboardPlugins"]
            };
        }

        /// <summary>
        /// Maps the older permission flags onto features. None needs every flag of AllBase, the log
        /// and monitor views need their own parts, and any repository flag needs Repository.
        /// </summary>
        public bool IsEnabled(IntegrationManagerLight light)
        {
            if (light == IntegrationManagerLight.None && this.IsEnabled(GallerelFeatures.AllBase) == false)
            {
                return false;
            }

            if (light.HasFlag(IntegrationManagerLight.LogView) && this.IsEnabled(GallerelFeatures.Log) == false)
            {
                return false;
            }

            if (light.HasFlag(IntegrationManagerLight.MonitorView) && this.IsEnabled(GallerelFeatures.Monitor) == false)
            {
                return false;
            }

            if (light.HasFlag(IntegrationManagerLight.RepositoryView | IntegrationManagerLight.RepositoryUpdate | IntegrationManagerLight.RepositoryCreate | IntegrationManagerLight.RepositoryDelete)
                || light.HasFlag(IntegrationManagerLight.RepositoryView)
                || light.HasFlag(IntegrationManagerLight.RepositoryUpdate)
                || light.HasFlag(IntegrationManagerLight.RepositoryCreate)
                || light.HasFlag(IntegrationManagerLight.RepositoryDelete))
            {
                if (this.IsEnabled(GallerelFeatures.Repository) == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
