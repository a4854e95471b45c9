/*
 * Renders a health-status badge in place of a tag-helper element: Process drops the element's own
 * tag and inserts the HTML built by GetHealthChecksInfo. That method takes a health-check result
 * from the app cache, fetching it from the administration service when no entry exists. It then
 * shows either a count of unhealthy entries, with the first one's description as tooltip, or a
 * healthy icon. Any exception, including a failed fetch, yields a fixed error badge instead.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using LazyCache;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.CustomExceptions;
using Gallerel.Libraries.Model.HealthChecks;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.TagHelpers;

public class HealthChecksTagHelper(IAppCache appCache, IOptions<ApplicationData> applicationData, IClientLoggingService client, IHttpContextAccessor httpContextAccessor) : TagHelper
{
    public override void Process(TagHelperContext context, TagHelperOutput output)
    {
        output.TagName = null; // Remove the <healthchecks> tag
        output.Content.SetHtmlContent(GetHealthChecksInfo());
    }

    /// <summary>Get system health info display HTML.</summary>
    /// <returns>HTML as string.</returns>
    public HtmlString GetHealthChecksInfo()
    {
        string html = string.Empty;

        try
        {
            // The factory blocks on the async fetch through .Result. A stored result is reused
            // until its 60-second expiry, and an exception from the fetch reaches the catch below.
            var healthChecksResult = appCache.GetOrAdd("HealthChecksResult", () => GetHealthChecksResultFromAdminService().Result, DateTimeOffset.Now.AddSeconds(60));

            // Status is compared as the enum's name string. A null result gives a null count, and
            // null > 0 is false, so a null result renders as healthy.
            var overallErrors = healthChecksResult?.Entries.Count(e => e.Value.Status == HealthStatusResult.Unhealthy.ToString());

            if (overallErrors > 0)
            {
                // The description is HTML-encoded because it is placed inside a title attribute.
                // Since at least one entry is unhealthy here, FirstOrDefault finds a match.
                html = $@"<div class=""d-flex flex-row flex-nowrap align-items-center"" title=""{System.Net.WebUtility.HtmlEncode(healthChecksResult?.Entries.FirstOrDefault(e => e.Value.Status == HealthStatusResult.Unhealthy.ToString()).Value.Description)}"">
                            <span class=""align-middle badge rounded-pill bg-danger""><i class=""fas fa-triangle-exclamation""></i></span>
                            <span class=""align-middle d-flex justify-content-center"">&nbsp;{overallErrors} Error(s)</span>
                        </div>";
            }
            else
            {
                html = @"<div class=""d-flex flex-row flex-nowrap align-items-center"" title=""Healthy"">
                            <span class=""align-middle badge rounded-pill bg-success""><i class=""fas fa-heartbeat""></i></span>
                        </div>";
            }
        }
        catch (Exception)
        {
            html = @"<div class=""badge rounded-pill bg-danger"" title=""Error when calling the Admin Service, please check you configuration"">
                        Error when getting Node System Health Information, please check your Security Configuration
                    </div>";
        }

        return new HtmlString(html);
    }

    /// <summary>Get System Health information from the Admin Service.</summary>
    /// <returns>Health Checks Result</returns>
    /// <exception cref="AdministrationException"></exception>
    private async Task<HealthChecksResult> GetHealthChecksResultFromAdminService()
    {
        // The Accept-Language value is overridden by the culture cookie when one is present, and
        // the chosen name becomes the last URL segment.
        var cultureName = Libraries.AspNetCore.HttpContextExtensions.GetAcceptLanguage(httpContextAccessor.HttpContext);
        var cookieCulture = WebClientCore.Culture.GetCookieCulture(httpContextAccessor);

        if (cookieCulture != null) cultureName = cookieCulture;

        var result = await InternalHttpClientSingleton.GetInstance().GetAsync(applicationData.Value.AdministrationServiceUrl + $"/api/healthchecks/results/risk/{cultureName}");


        var resultAsString = await result.Content.ReadAsStringAsync();

        if (result.IsSuccessStatusCode)
        {
            var healthChecksResult = resultAsString.ToObject<HealthChecksResult>();

            if (healthChecksResult != null)
                return healthChecksResult;
        }

        // Reached on a non-success status or a null deserialization. The body is cut at the first
        // '#' and anything shaped like a tag is removed, so "<h1>Denied</h1>#x" logs "Denied".
        int hashIndex = resultAsString.IndexOf('#');
        string messageString = hashIndex == -1 ? resultAsString : resultAsString.Substring(0, hashIndex);

        Regex regex = new Regex("<.*?>");
        messageString = regex.Replace(messageString, "");

        client.LogError($"Fatal Error when calling the Admin service. Code:{result.StatusCode}, Message:{messageString}");
        // This exception surfaces in GetHealthChecksInfo's catch, which shows the error badge. It
        // carries the requested URI.
        throw new AdministrationException("Unable to get Health Checks Result for this ServiceInstance", result.RequestMessage?.RequestUri?.ToString()!);
    }
}
