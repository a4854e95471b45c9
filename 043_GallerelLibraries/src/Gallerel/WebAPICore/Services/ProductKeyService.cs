using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.ProductKeysCore;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Service for handling product key related operations
/// </summary>
public class ProductKeyService
{
    private readonly ILogger<ProductKeyService> _logger;
    private readonly SystemParameterManager _systemParameterManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductKeyService"/> class.
    /// </summary>
    public ProductKeyService(ILogger<ProductKeyService> logger, SystemParameterManager systemParameterManager)
    {
        this._logger = logger;
        this._systemParameterManager = systemParameterManager;
    }

    /// <summary>
    /// Gets the product key.
    /// </summary>
    /// <returns>The decrypted product key.</returns>
    public ProductKeyAES GetProductKey()
    {
        string productKeyValue = ((Parameter)this._systemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;
        // An absent or empty stored key is rejected before decryption is attempted.
        ArgumentException.ThrowIfNullOrEmpty(productKeyValue, "productKey");

        ProductKeyAES? decryptedProductKey = ProductKeyAES.DecryptAES(productKeyValue);
        // DecryptAES can return null; throwing here means callers of GetProductKey never receive a
        // null key.
        ArgumentNullException.ThrowIfNull(decryptedProductKey, nameof(decryptedProductKey));

        return decryptedProductKey;
    }

    /// <summary>
    /// Validates the product key.
    /// </summary>
    /// <returns>
    /// True if the product key is valid; otherwise, false.
    /// </returns>
    public bool IsValidProductKey()
    {
        // A missing, empty or undecryptable key throws from GetProductKey instead of returning
        // false, so callers must handle exceptions as well as the result.
        var productKey = GetProductKey();
        var customerName = ((Parameter)this._systemParameterManager.GetByKey(SystemParameterKeys.CustomerName)).Value;
        // Only a null customer name is rejected; an empty name still reaches the validity check.
        ArgumentNullException.ThrowIfNull(customerName, nameof(customerName));

        if (productKey.IsValid("Gallerel", customerName))
        {
            this._logger.LogTrace("Product key is valid...");
            return true;
        }
        else
        {
            // The key's own customer name is logged so it can be compared with the configured one;
            // "O" gives a round-trip date format.
            this._logger.LogError("Product key is invalid. ProductKeyType:{0}, ProductName:{1}, CustomerName: {2}, ExpiryDate: {3}, NeverExpire: {4}",
            productKey.Type.ToString(),
            productKey.ProductName,
            productKey.CustomerName,
            productKey.ExpiryDate.ToString("O"),
            productKey.NeverExpires);
        }

        return false;
    }

    /// <summary>
    /// True when the stored product key is valid and licenses the feature. Throws as
    /// <see cref="IsValidProductKey()"/> does when no key can be read.
    /// </summary>
    public bool HasFeature(string feature) => IsValidProductKey() && GetProductKey().HasAccessTo(feature);

    /// <summary>The number of items the product key allows for a feature, or null when it sets none.</summary>
    public int? GetLimit(string feature) => GetProductKey().Data.TryGetValue(feature, out var limit) ? limit : null;

    public int? GetDomainLimit() => GetLimit("Domain");

    /// <summary>The product key as it is stored, encrypted.</summary>
    public string GetEncryptedProductKey() => ((Parameter)this._systemParameterManager.GetByKey(SystemParameterKeys.ProductKey)).Value;

    /// <summary>A key that is not stored yet is valid when it decrypts and is valid for the customer name.</summary>
    public bool IsValidProductKey(string customerName, string productKey) =>
        ProductKeyAES.DecryptAES(productKey)?.IsValid("Gallerel", customerName) == true;
}
