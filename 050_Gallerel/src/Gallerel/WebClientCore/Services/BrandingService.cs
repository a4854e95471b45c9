/*
 * Reads the product key from the branding settings endpoint, caches it for ten minutes under one
 * shared key, and answers licence questions from it. LicenseType, IsBrandingEnabled and
 * IsDashboardPluginsEnabled all go through GetProductKey, so one fetch serves all three until the
 * cache entry expires. Branding also needs a name in the bound BrandingSettingsModel options.
 */
using LazyCache;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.SettingsModel;

namespace Gallerel.WebClientCore.Services
{
    public class BrandingService
    {
        private readonly ILogger<BrandingService> _logger;
        private readonly GetDataService _getDataService;
        private readonly IAppCache _appCache;
        /// <summary>
        /// This is a snapshot options accessor, so the branding name is read per scope while the
        /// product key stays cached for its full ten minutes.
        /// </summary>
        private readonly IOptionsSnapshot<BrandingSettingsModel> _brandingSettingsModel;

        public BrandingService(ILogger<BrandingService> logger, GetDataService getDataService, IAppCache appCache, IOptionsSnapshot<BrandingSettingsModel> brandingSettingsModel)
        {
            _logger = logger;
            _getDataService = getDataService;
            _appCache = appCache;
            _brandingSettingsModel =  brandingSettingsModel;
        }

        /// <summary>
        /// Get the product key from the server.
        /// </summary>
        /// <returns>A <see cref="Gallerel.Libraries.ProductKeysCore.ProductKeyAES"/> if successfully, otherwise an empty product key</returns>
        private async Task<ProductKeyAES> GetProductKey()
        {
           // The cache key is shared across the app. The empty key returned for missing data is
           // cached too, so licence checks stay off for up to ten minutes after a failed read.
           // Exceptions from the fetch are not caught here and reach the public methods' callers.
           var productKey = await _appCache.GetOrAddAsync("ProductKey", async () =>
            {
                var serverData = await _getDataService.GetDataInApiCollection("api/Settings/Branding");

                if (serverData is null)
                {
                    _logger.LogError("Product key not found");
                    return new ProductKeyAES();
                }

                var serverKey = serverData.ToObject<ProductKeyAES>();


                if (serverKey is null)
                {
                    _logger.LogError("Product key not found");
                    return new ProductKeyAES();
                }

                _logger.LogTrace("Product key found");

                return serverKey;
            },TimeSpan.FromMinutes(10));

            return productKey;
        }

        /// <summary>
        /// Returns licensetype such as Free for Life or Subscription
        /// </summary>
        /// <returns></returns>
        public async Task<string> LicenseType()
        {
            var productKey = await GetProductKey();

            // A key that never expires yields, for example, "Subscription, never expires".
            // Otherwise the expiry date is appended using its default ToString format.
            if (productKey.NeverExpires)
                return $"{productKey.Type.ToString()}, never expires";

            return $"{productKey.Type.ToString()}, valid until {productKey.ExpiryDate.ToString()}";
        }

        /// <summary>
        /// Returns true if the client has a valid license key that allows branding and a branding name is configured.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsBrandingEnabled()
        {
            var productKey = await GetProductKey();

            // Test licensetype
            if (productKey.HasAccessTo("Branding"))
            {
                // Only null counts as unconfigured, so an empty name still enables branding when
                // the licence allows it.
                if (_brandingSettingsModel.Value.Name is not null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if dashboard plugins are enabled for the server license.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsDashboardPluginsEnabled()
        {
            var productKey = await GetProductKey();

            // Unlike branding, no settings are checked here, and the licence alone decides.
            return productKey.HasAccessTo("DashboardPlugins");
        }
    }
}
