/*
 * Reads another instance's settings over HTTP through a connection manager built from the given
 * instance address and client factory, with default credentials enabled.
 */
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Api.v1_0;

namespace Gallerel.WebAPICore.Extensions;

public class ExternalInstanceApiHandler : IExternalInstanceInterface {
  private string _webApiBaseAddress;
  private ApiConnectionManagerCore apiConnectionManager;

  public ExternalInstanceApiHandler(string externalInstanceUri, IHttpClientFactory httpClientFactory) {
    ApiConnectionCore apiConnection = new(externalInstanceUri, "test");
    apiConnectionManager = new ApiConnectionManagerCore(httpClientFactory, apiConnection) { UseDefaultCredentials = true };

    _webApiBaseAddress = Strings.AddEndingSlashIfNotExistsUri(externalInstanceUri);
  }

  /// <summary>
  /// The path is relative to the instance address; a null object from the manager reaches the
  /// caller unchanged.
  /// </summary>
  public async Task<Settings> GetSettings() => await apiConnectionManager.GetObject<Settings>("api/settings") ?? null;
}
