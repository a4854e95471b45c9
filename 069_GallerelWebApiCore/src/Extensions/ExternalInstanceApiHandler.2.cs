/*
 * Calls another instance's web API through an ApiConnectionManagerCore built from its URI, using
 * the process's default credentials, and reads that instance's settings.
 */
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v1_0;

namespace Gallerel.WebAPICore.Extensions;

public class ExternalInstanceApiHandler : IExternalInstanceInterface
{
    private string _webApiBaseAddress;
    private ApiConnectionManagerCore apiConnectionManager;

    public ExternalInstanceApiHandler(string externalInstanceUri, IHttpClientFactory httpClientFactory)
    {

        var connection = new ApiConnectionCore(externalInstanceUri, "test");
        this.apiConnectionManager = new ApiConnectionManagerCore(httpClientFactory, connection) { UseDefaultCredentials = true };
        // The base address is stored with a trailing slash, but requests go through the connection
        // manager with relative paths.
        this._webApiBaseAddress = externalInstanceUri.AddEndingSlashIfNotExistsUri();
    }


    /// <summary>
    /// Returns null when the manager yields no Settings object for "api/settings".
    /// </summary>
    public async Task<Settings?> GetSettings()
    {
        Settings? result = await this.apiConnectionManager.GetObject<Settings>("api/settings");

        return result ?? null;
    }
}
