/*
 * Supplies the settings that the shared authorization base class works with, by asking the web API
 * through the named WebApiClient HTTP client. A successful settings call is followed by a call for
 * repository permissions. The two permission lists are then merged per object type, so a type
 * stays permitted only when every entry for it is permitted. An upgrade-required error from the
 * first call is raised as ProductKeyInvalidException; any other failure is logged and yields null.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Exceptions;

using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Authorization;

public class GallerelAuthorizationHandler : GallerelAuthorizationHandlerBase
{
    private readonly ILogger<GallerelAuthorizationHandler> _logger;
    private readonly IHttpClientFactory _httpClientFactory;

    public GallerelAuthorizationHandler(ILogger<GallerelAuthorizationHandler> logger, IHttpClientFactory httpClientFactory, IHttpContextAccessor httpContextAccessor, ScopedSettings scopedSettings) : base(scopedSettings, httpContextAccessor)
    {
        _logger = logger;

        _httpClientFactory = httpClientFactory;
    }

    protected override async Task<Settings?> GetSettingsAsync(AuthorizationHandlerContext context)
    {
        try
        {
            var httpContext = _httpContextAccessor.HttpContext;
            // When Identity is null, the comparison is not false, so only an identity that reports
            // itself as not authenticated stops here.
            if (httpContext is null || context.User.Identity?.IsAuthenticated == false)
            {
                // Without a context, or when the user is not authenticated, we can not get settings
                return null;
            }

            // we get settings from the web API with a GET request
            var webapiClient = _httpClientFactory.CreateClient("WebApiClient");

            var response = await webapiClient.GetAsync("api/settings");

            _logger.LogDebug("WebAPI response for settings: {StatusCode}", response.StatusCode);

            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync();

                _logger.LogError("Error while getting settings: {Error}", error);

                // we've got an ApiCollection, so we need to check the error code
                dynamic? jsonResponse = JsonConvert.DeserializeObject<ApiCollection>(value: error);

                // Only an error code equal to 426, the value of UpgradeRequired, becomes an
                // exception. Any other error body, including one that is not a collection, ends in
                // null.
                if (jsonResponse is not null)
                {
                    // check if the error is Invalid Product Key
                    if (jsonResponse.Collection.Error.Code == ((int)System.Net.HttpStatusCode.UpgradeRequired).ToString())
                    {
                        throw new ProductKeyInvalidException($"Error:{jsonResponse.Collection.Error.Message}, StatusCode: {jsonResponse.Collection.Error.Code} ");
                    }
                }
                return null;
            }

            var responseBody = await response.Content.ReadAsStringAsync();

            var json = JsonConvert.DeserializeObject<ApiCollection>(value: responseBody);

            var settings = json?.ToObject<Settings>();

            // Settings are returned only when this second call succeeds; a failed permissions call
            // returns null even though the first settings were read.
            var response2 = await webapiClient.GetAsync("api/settings/repository/permissions");

            if (response2.IsSuccessStatusCode)
            {
                var responseBody2 = await response2.Content.ReadAsStringAsync();

                var json2 = JsonConvert.DeserializeObject<ApiCollection>(value: responseBody2);

                var settings2 = json2?.ToObject<Settings>();

                // If the permissions body cannot be read as settings, the first settings are
                // returned without merging.
                if (settings2 is not null)
                {
                    var permissions = new List<Permission>();

                    // Exact Merge of user permissions from settings1 and settings2

                    foreach (var item in settings.UserPermissions.Union(settings2.UserPermissions))
                    {
                        // The first entry seen for an object type is kept, and later entries can
                        // only revoke it. With Files permitted in the settings and not permitted
                        // in the repository permissions, the merged Files entry is not permitted.
                        // The kept entry is the original object, so its Permitted flag is changed
                        // in place.
                        var permission = permissions.FirstOrDefault(p => p.ObjectType == item.ObjectType);

                        if (permission == null)
                        {
                            permissions.Add(item);
                        }
                        else
                        {
                            if (!permission.Permitted || !item.Permitted)
                            {
                                permission.Permitted = false;
                            }
                        }
                    }

                    // Merge of user permissions from settings2 into settings1

                    settings.UserPermissions = permissions;
                }

                return settings;
            }
            else
            {
                var error = await response2.Content.ReadAsStringAsync();

                _logger.LogError("Error while getting repository settings: {Error}", error);

                return null;
            }

        }
        catch (ProductKeyInvalidException)
        {
            // Rethrown so the general catch below does not log it and return null; callers see the
            // invalid product key.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures, including request and deserialization errors, are logged and fall
            // through to null.
            _logger.LogError(ex, "Error while getting settings");
        }

        return null;
    }
}
