/*
 * Refuses every action unless the product key is valid, except anonymous endpoints and a fixed
 * list of paths that setup and navigation call before a licence exists. An invalid key and any
 * error during the check both leave the pre-action hook as ProductKeyInvalidException, so the
 * response is decided by whatever handles that exception.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Gallerel.WebAPICore.Exceptions;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.Filters;

public class ProductKeyFilter : IActionFilter {
  /// <summary>
  /// Compared with EndsWith ignoring case, so each entry also matches below any path prefix, and a
  /// trailing-slash variant needs its own entry, as for licenseinformation.
  /// </summary>
  private static readonly string[] _excludedPaths = [
    "api/settings",
    "api/licenseinformation/verify",
    "api/Settings/IsValidProductKey",
    "/api/Status",
    "/api/status/licenseinformation",
    "/api/status/licenseinformation/",
    "/api/status/licenseinformation/verify",
    "api/settings/repository/permissions",              // WebApp setup/permissions polls before licence is entered
    "api/settings/ActiveParts",                         // Navigation needs ActiveParts without user licence
    "api/systemParameters/UseActiveDirectoryGroups",    // Navigation needs this flag without user licence
    "api/systemParameters/UseContracts",                // Navigation showIntegrations needs this flag without user licence
    "api/systemParameters/DisableCustomFields",         // CustomFields metadata handler needs this without user licence
  ];
  private readonly ILogger<ProductKeyFilter> _logger;
  private readonly ProductKeyService _productKeyService;

  public ProductKeyFilter(ILogger<ProductKeyFilter> logger, ProductKeyService productKeyService) {
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    _productKeyService = productKeyService ?? throw new ArgumentNullException(nameof(productKeyService));
  }

  public void OnActionExecuting(ActionExecutingContext context) {
    if (context.ActionDescriptor.EndpointMetadata.OfType<AllowAnonymousAttribute>().Any()) {
      return;
    }

    // A request without a path value is never excluded.
    if (_excludedPaths.Any(path => context.HttpContext.Request.Path.Value?.EndsWith(path, StringComparison.OrdinalIgnoreCase) ?? false)) {
      return;
    }

    try {
      if (_productKeyService.IsValidProductKey()) {
        _logger.LogTrace("Product key is valid...");
      }
      else {
        // This throw is caught just below and rewrapped, so callers always see the generic message
        // with this exception as the inner one.
        throw new ProductKeyInvalidException("Your product key is invalid. Please investigate the diagnostics files for more information.");
      }
    }
    catch (Exception exception) {
      _logger.LogError(exception, "An error occurred while checking the product key.");
      throw new ProductKeyInvalidException("An error occurred while checking the product key.", exception);
    }
  }

  public void OnActionExecuted(ActionExecutedContext context) {
  }
}
