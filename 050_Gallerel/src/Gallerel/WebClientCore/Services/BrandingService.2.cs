/*
 * Answers licence and feature questions from a product key fetched from "api/Settings/Branding"
 * through GetDataService. Every public method first calls GetProductKey, which caches the key in
 * IAppCache under "ProductKey" for ten minutes. Branding also depends on the Branding settings
 * section having a Name. When the API returns nothing or the conversion fails, a default
 * ProductKeyAES is logged, returned and cached, so that fallback lasts for the same ten minutes.
 */
namespace Gallerel.WebClientCore.Services;

using LazyCache;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.ProductKeysCore;
using Gallerel.Libraries.Authorization.Policies;

using Gallerel.WebClientCore.SettingsModel;

using System;
using System.Threading.Tasks;
using Gallerel.Libraries.Authorization.Services;

public class BrandingService
{
    private readonly ILogger<BrandingService> _logger;
    private readonly GetDataService _getDataService;
    private readonly IAppCache _appCache;
    private readonly IOptionsSnapshot<BrandingSettingsModel> _brandingSettingsModel;

    public BrandingService(ILogger<BrandingService> logger, GetDataService getDataService, IAppCache appCache, IOptionsSnapshot<BrandingSettingsModel> brandingSettingsModel)
    {
        _logger = logger;
        _getDataService = getDataService;
        _appCache = appCache;
        _brandingSettingsModel = brandingSettingsModel;
    }

    private async Task<ProductKeyAES> GetProductKey()
    {
        // The factory runs only on a cache miss. The fixed key "ProductKey" means every caller
        // sharing this IAppCache gets the same instance until it expires.
        var productKey = await _appCache.GetOrAddAsync("ProductKey", async () =>
        {
            var databasesCollection = await _getDataService.GetDataInApiCollection("api/Settings/Branding");

            if (databasesCollection == null)
            {
                _logger.LogError("Product key not found");
                return new ProductKeyAES();
            }

            // A response that is present but cannot be converted gets the same empty-key fallback
            // as a missing one.
            var db = databasesCollection.ToObject<ProductKeyAES>();
            if (db == null)
            {
                _logger.LogError("Product key not found");
                return new ProductKeyAES();
            }

            _logger.LogTrace("Product key found");
            return db;
        }, TimeSpan.FromMinutes(10));

        return productKey;
    }

    /// <summary>
    /// The result is Type followed by the expiry text. For example, Type "Pro" gives "Pro, never
    /// expires", or "Pro, valid until " followed by ExpiryDate's string form.
    /// </summary>
    public async Task<string> LicenseType()
    {
        var productKey = await GetProductKey();

        if (productKey.NeverExpires)
            return productKey.Type + ", never expires";

        return productKey.Type + ", valid until " + productKey.ExpiryDate;
    }

    public async Task<bool> IsBrandingEnabled()
    {
        var productKey = await GetProductKey();

        // Both conditions must hold: the key grants "Branding" and Name is not null. An empty
        // string Name still counts as set.
        if (productKey.HasAccessTo("Branding") && _brandingSettingsModel.Value.Name != null)
        {
            return true;
        }

        return false;
    }

    public async Task<bool> IsDashboardPluginsEnabled()
    {
        var productKey = await GetProductKey();
        return productKey.HasAccessTo("DashboardPlugins");
    }
}
