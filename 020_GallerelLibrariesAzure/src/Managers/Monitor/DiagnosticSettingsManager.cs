  /*
   * Lists, creates or updates, and deletes Azure Monitor diagnostic settings for a resource, and
   * lists the log configuration of an App Service site. The read calls go through the inherited
   * GetList, so they get paging and the one-time token renewal. The write and delete calls use the
   * management connection directly and check the reply with the local ThrowExceptionIf, which
   * renews no token.
   */
  using Gallerel.Libraries.Azure.Connections.Interfaces;
  using Gallerel.Libraries.Azure.Managers;
  using Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;
  using Newtonsoft.Json;
  using System.Collections.Generic;
  using System.Net;
  using GlobalModel = Gallerel.Libraries.Azure.Models;

  namespace Gallerel.Libraries.Azure.Managers.Monitor
  {
      public class DiagnosticSettingsManager : _BaseResourceManager
      {
          public DiagnosticSettingsManager(IAzureApiConnection azureConnectionManager, string subscriptionId)
              : base(azureConnectionManager, subscriptionId)
          {
          }

          /// <summary>
          /// https://docs.microsoft.com/en-us/rest/api/monitor/diagnostic-settings/list
          /// </summary>
          /// <param name="resourceUri"></param>
          /// <returns></returns>
          public List<DiagnosticSettingsResource> GetDiagnosticSettingsByResourceId(string resourceUri)
          {
              // Uses the older preview API version and a lowercase provider segment; resourceUri
              // is the full resource path.
              var resource = this.GetList<DiagnosticSettingsResource>($"{resourceUri}/providers/microsoft.insights/diagnosticSettings", GlobalModel.ApiVersion.V_2017_05_01_preview);

              return resource;
          }

          /// <summary>
          /// https://docs.microsoft.com/en-us/rest/api/appservice/webapps/listdiagnosticlogsconfigurations
          /// </summary>
          /// <param name="resourceGroupName"></param>
          /// <param name="webSiteName"></param>
          /// <returns></returns>
          public List<DiagnosticSettingsResource> GetDiagnosticSettingsByWebSite(string resourceGroupName, string webSiteName)
          {
              // Built from the resource group and site names rather than a resource id, and read
              // with a different API version from the Insights calls.
              var resource = this.GetList<DiagnosticSettingsResource>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/logs", GlobalModel.ApiVersion.V_2022_03_01);

              return resource;
          }

          /// <summary>
          /// Same path as GetDiagnosticSettingsByResourceId but with the newer preview version,
          /// which the write and delete methods also use.
          /// </summary>
          public List<DiagnosticSettingsResource> GetDiagnosticSettingsByResourceUri(string resourceUri)
          {
              var resource = this.GetList<DiagnosticSettingsResource>($"{resourceUri}/providers/Microsoft.Insights/diagnosticSettings", GlobalModel.ApiVersion.V_2021_05_01_preview);

              return resource;
          }

          public DiagnosticSettingsResource CreatesOrUpdatesDiagnosticsSettings(string resourceUri, string name, string body)
          {
              string partUrl = $"/{resourceUri}/providers/Microsoft.Insights/diagnosticSettings/{name}";

              // The body is sent as raw JSON as given. The reply must be 200 OK, so any other
              // status, including another 2xx code, throws before deserialization.
              var result = _azureApiConnection.Managment.HttpPut(partUrl, body, GlobalModel.ApiVersion.V_2021_05_01_preview);
              ThrowExceptionIf(result);

              return JsonConvert.DeserializeObject<DiagnosticSettingsResource>(result.Body);
          }

          public HttpStatusCode DeleteDiagnosticsSettings(string resourceUri, string name)
          {
              // Unlike the list paths, the write and delete paths put a leading slash before
              // resourceUri.
              string partUrl = $"/{resourceUri}/providers/Microsoft.Insights/diagnosticSettings/{name}";

              var result = _azureApiConnection.Managment.HttpDelete(partUrl, GlobalModel.ApiVersion.V_2021_05_01_preview);
              // A delete answered with 204 is accepted as well, so callers get OK or NoContent back.
              if (result.Exception != null || result.StatusCode != HttpStatusCode.NoContent)
                  ThrowExceptionIf(result);

              return result.StatusCode;
          }

          /// <summary>
          /// Throws ApiResponseException when the response carries an exception or any status other
          /// than 200. Nothing here renews the token or retries, so an expired token fails the
          /// call.
          /// </summary>
          private static void ThrowExceptionIf(Gallerel.Libraries.Api.ApiResponse apiResponse)
          {
              // Check and handle if error occured
            if (apiResponse.Exception != null || apiResponse.StatusCode != HttpStatusCode.OK)
            {
              // The cow dropped the glass ;-((
              throw new Gallerel.Libraries.Api.Exceptions.ApiResponseException(apiResponse);
            }
          }
      }
  }
