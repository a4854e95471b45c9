/*
 * Supplies branding details from the first branding plugin found, cached for five minutes.
 * GetBrandingDetails wraps a cache chosen by the config-database connection string and, on a miss,
 * calls Internal, which loads the plugins and maps the first one's style onto a BrandingDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Api.v4.Branding;
using Gallerel.Libraries.Plugins.Core.BrandingPlugin.Interfaces;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Helper
{
    public class BrandingPluginHelper
    {
        /// <summary>
        /// Gives the directory that Internal scans for plugin assemblies.
        /// </summary>
        private readonly PluginsService _pluginsService;
        public BrandingPluginHelper(PluginsService pluginsService)
        {
            _pluginsService = pluginsService;
        }
        
        /// <summary>
        /// Gets the branding details provided by the first available branding plugin.
        /// </summary>
        /// <param name="GallerelConfigDatabaseConnectionString"></param>
        /// <returns></returns>
        internal BrandingDetails GetBrandingDetails(string GallerelConfigDatabaseConnectionString)
        {
            // Each call builds a new CachingService wrapper, but the cache under it comes from
            // CacheManager by connection string, so entries outlive this call.
            var cache = new CachingService(Libraries.Common.Cache.CacheManager.Instance.GetCache(GallerelConfigDatabaseConnectionString));

            // The key is fixed, so each underlying cache holds one branding entry. The factory
            // runs only on a miss, with expiry set to five minutes from now.
            var result = cache.GetOrAdd("BrandingStyle", () => {
                return Internal();
            }, DateTimeOffset.Now.AddMinutes(5));

            return result;
        }

        private BrandingDetails Internal()
        {
            // Load all plugins
            List<IBrandingPlugin> plugins = Plugins.GetPlugins<IBrandingPlugin>(_pluginsService.GetAssemblyPluginDirectory(), "*.dll");

            // The order of the loaded list decides which plugin wins; any others are ignored.
            var plugin = plugins.FirstOrDefault();

            if (plugin != null)
            {
                var style = plugin.GetBrandingStyle();

                return new BrandingDetails
                {
                    Name = plugin.Name,
                    CompanyName = style.CompanyName,
                    DisplayName = style.DisplayName,
                    Icon = style.Icon,
                    Logo = style.Logo,
                    SupportSendBugReport = style.SupportSendBugReport,
                    SupportSendFeatureRequest = style.SupportSendFeatureRequest,
                    WebSite = style.WebSite,
                };
            }
            else
            {
                // Callers must handle a null result when the directory yields no branding plugin.
                return null; // No plugins enabled
            }
        }
    }
}
