/*
 * Supplies branding details taken from the first branding plugin found in the plugin directory,
 * caching the result for five minutes. GetBrandingDetails picks a cache by the configuration
 * database connection string and asks it for the "BrandingStyle" entry. Only on a cache miss does
 * Internal load the plugins and copy the plugin's style fields into a BrandingDetails object.
 */
using LazyCache;
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Model.Api.v4.Branding;
using Gallerel.Libraries.Plugins.Core.BrandingPlugin.Interfaces;
using Gallerel.WebAPICore.Services;
using Gallerel.Libraries.Common.Assemblies;

namespace Gallerel.WebAPICore.Helper
{
    public class BrandingPluginHelper
    {
        private readonly PluginsService _pluginsService;

        public BrandingPluginHelper(PluginsService pluginsService)
        {
            _pluginsService = pluginsService;
        }

        internal BrandingDetails GetBrandingDetails(string GallerelConfigDatabaseConnectionString)
        {
            // Each connection string gets its own cache, so the same entry key holds a separate
            // value per configuration database.
            var cacheManager = CacheManager.Instance.GetCache(GallerelConfigDatabaseConnectionString);
            var lazyCache = new CachingService(cacheManager);

            // The expiry is absolute at five minutes from the load, so a changed plugin is picked
            // up within at most that time.
            var details = lazyCache.GetOrAdd("BrandingStyle", () => Internal(), DateTimeOffset.Now.AddMinutes(5));

            return details;
        }

        private Libraries.Model.Api.v4.Branding.BrandingDetails Internal()
        {
            //Load Branding Plugin
            var listOfPlugins = Plugins.GetPlugins<IBrandingPlugin>(_pluginsService.GetAssemblyPluginDirectory(), "*.dll");

            //There really shouldn't be more than one Plugin/DLL for this type of functionality.
            var plugin = listOfPlugins.FirstOrDefault();

            // With no plugin found the method returns null, so callers must handle missing
            // branding.
            if (plugin != null)
            {
                // The style is fetched once and its fields are copied, with Name taken from the
                // plugin itself rather than from the style.
                var brandingStyle = plugin.GetBrandingStyle();

                var output = new BrandingDetails
                {
                    Name = plugin.Name,
                    CompanyName = brandingStyle.CompanyName,
                    DisplayName = brandingStyle.DisplayName,
                    Icon = brandingStyle.Icon,
                    Logo = brandingStyle.Logo,
                    SupportSendBugReport = brandingStyle.SupportSendBugReport,
                    SupportSendFeatureRequest = brandingStyle.SupportSendFeatureRequest,
                    WebSite = brandingStyle.WebSite
                };

                return output;
            }

            return null;
        }
    }
}
