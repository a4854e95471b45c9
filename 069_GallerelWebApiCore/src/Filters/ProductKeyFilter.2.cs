using Gallerel.WebAPICore.Exceptions;
using Gallerel.WebAPICore.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace Gallerel.WebAPICore.Filters
{
    /// <summary>
    /// Validate Product key before returning any good/information to caller.
    /// </summary>
    public class ProductKeyFilter : IActionFilter
    {
        private readonly ILogger<ProductKeyFilter> _logger;
        private readonly ProductKeyService _productKeyService;

        public ProductKeyFilter(
            ILogger<ProductKeyFilter> logger,
            ProductKeyService productKeyService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _productKeyService = productKeyService ?? throw new ArgumentNullException(nameof(productKeyService));
        }

        /// <summary>
        /// These paths are excluded from the check, because Security pages/views should not be blocked away.
        /// Everything else must be possible to use, to update the Product Key.
        /// </summary>
        private static readonly string[] _excludedPaths = new[]
        {
            "api/settings",
            "api/licenseinformation/verify",
            "api/Settings/IsValidProductKey",
            "/api/Status",
            "/api/status/licenseinformation",
            "/api/status/licenseinformation/", // Note. this is used to (extra) fetch the license information.
            "/api/status/licenseinformation/verify",

            "api/settings/repository/permissions",
            "api/settings/ActiveParts",

            "api/systemParameters/UseActiveDirectoryGroups",
            "api/systemParameters/UseContracts",
            "api/systemParameters/DisableCustomFields",
        };

        public void OnActionExecuting(ActionExecutingContext context)
        {
            // Exclude when AllowAnonymousAttribute is furnished.
            if (context.ActionDescriptor.EndpointMetadata.OfType<AllowAnonymousAttribute>().Any())
            {
                return;
            }

            // Verify if we have hit a path that should be excluded, and if so, we just allow the request to proceed.
            if (_excludedPaths.Any(path => context.HttpContext.Request.Path.Value?.EndsWith(path, StringComparison.OrdinalIgnoreCase) ?? false))
            {
                return;
            }

            // The invalid-key exception thrown inside is also caught below, so it is logged and
            // rethrown wrapped with the generic message.
            try
            {
                // Product Key is checked at startup.
                if (_productKeyService.IsValidProductKey())
                {
                    var logMessage = $"Product key is valid...";
                    _logger.LogTrace(logMessage);
                }
                else
                {
                    throw new ProductKeyInvalidException("Your product key is invalid. Please investigate the diagnostics files for more information.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while checking the product key.");
                // The exception is thrown from the filter rather than set as a result, so the
                // response depends on the exception handling further up.
                throw new ProductKeyInvalidException("An error occurred while checking the product key.", ex);
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
