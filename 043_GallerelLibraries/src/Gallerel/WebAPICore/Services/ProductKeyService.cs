using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization;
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
}
