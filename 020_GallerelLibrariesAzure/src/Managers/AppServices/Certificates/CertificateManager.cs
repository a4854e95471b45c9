  /*
   * Reads App Service certificates through the management API, either across the subscription,
   * within one resource group, or as a single named certificate. The two list methods fetch every
   * result page through the inherited GetList, then drop each certificate whose Name matches any
   * given regular expression. The single lookup uses the inherited Get. All three build paths from
   * the constructor's subscription id and use the same API version.
   */
  using Gallerel.Libraries.Azure.Connections.Interfaces;
  using Gallerel.Libraries.Azure.Managers;
  using Gallerel.Libraries.Azure.Models.AppServices.Certificates;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;

  namespace Gallerel.Libraries.Azure.Managers.AppServices.Certificates
  {
      public class CertificateManager : _BaseResourceManager
      {
          public CertificateManager(IAzureApiConnection azureConnectionManager, string subscriptionId)
            : base(azureConnectionManager, subscriptionId)
          {
          }

          /// <summary>
          /// https://docs.microsoft.com/en-us/rest/api/appservice/certificates/getbysubscription
          /// </summary>
          /// <returns></returns>
          public List<Certificate> GetCertificates(List<string> excludeFilters = null)
          {
              // GetList follows each NextLink page and merges the pages into one list. It renews
              // the token and retries once on an expired-token 401, and throws
              // ApiResponseException on any other failure.
              var certificates = this.GetList<Certificate>($"subscriptions/{_subscriptionId}/providers/Microsoft.Web/certificates", Gallerel.Libraries.Azure.Models.ApiVersion.V_2019_08_01);

              // A null or empty filter list returns the fetched list unchanged, so passing no
              // filters returns everything.
              if (certificates != null && certificates.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
              {
                  List<Certificate> result = new List<Certificate>();

                  foreach (var item in certificates)
                  {
                      // Patterns are unanchored and case-sensitive: the filter "test" excludes
                      // "my-test-cert" but not "TEST". An invalid pattern or a null Name makes
                      // Regex.IsMatch throw, which aborts the whole call.
                      if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                      {
                          result.Add(item);
                      }
                  }

                  return result;
              }
              else
              {
                  return certificates;
              }
          }

          /// <summary>
          /// https://docs.microsoft.com/en-us/rest/api/appservice/certificates/listbyresourcegroup
          /// </summary>
          /// <returns></returns>
          public List<Certificate> GetCertificatesByResourceGroup(string resourceGroupName, List<string> excludeFilters = null)
          {
              // Same call and exclusion rule as the subscription-wide list, narrowed to
              // resourceGroupName.
              var certificates = this.GetList<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/certificates", Gallerel.Libraries.Azure.Models.ApiVersion.V_2019_08_01);

              if (certificates != null && certificates.Count > 0 && excludeFilters != null && excludeFilters.Count > 0)
              {
                  List<Certificate> result = new List<Certificate>();

                  foreach (var item in certificates)
                  {
                      if (excludeFilters == null || !excludeFilters.Any(x => Regex.IsMatch(item.Name, x)))
                      {
                          result.Add(item);
                      }
                  }

                  return result;
              }
              else
              {
                  return certificates;
              }
          }

          /// <summary>
          /// https://docs.microsoft.com/en-us/rest/api/appservice/certificates/get
          /// </summary>
          /// <returns></returns>
          public Certificate GetCertificate(string resourceGroupName, string name)
          {
              // Get deserializes the body straight into one Certificate, with the same single
              // retry after an expired token.
              var certificate = this.Get<Certificate>($"subscriptions/{_subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/certificates/{name}", Gallerel.Libraries.Azure.Models.ApiVersion.V_2019_08_01);

              return certificate;
          }
      }
  }
