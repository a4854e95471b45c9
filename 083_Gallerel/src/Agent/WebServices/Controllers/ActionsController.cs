/*
 * Serves the agent's action API for monitored resources. It clears the AI diagnostics error state,
 * builds view models for the AI diagnostics page and for web service details, edit and certificate
 * pages, and saves web service settings. Every web service lookup first resolves an application id
 * from the application name, ignoring case, then matches the web service by exact name and that
 * id. The save endpoints change the web service entry inside the agent settings snapshot in place,
 * then persist the whole settings object through the protected settings service. Successful saves
 * and the clear endpoint answer with an ApiCollectionDto carrying the request URL and the assembly
 * file version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Helpers;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.SourceGenerators.ActionControllerBase;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Agent.WebServices.Models.ViewModels;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.WebServices.Controllers
{
    /// <summary>
    /// A RESTful API to perform actions on monitored resources.
    /// </summary>
    [ApiController]
    public class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// Read by the AI diagnostics details view model. ClearAiDiagnostics writes to the instance
        /// it receives through [FromServices], not to this field.
        /// </summary>
        private readonly AIDiagnosticsResult _aIDiagnosticsResult;
        /// <summary>
        /// Captured once from the snapshot's Value in the constructor. ClearAiDiagnostics sets
        /// ClearTime on this same object before saving it, so the saved object is the one this
        /// controller holds.
        /// </summary>
        private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
        private readonly CategoryTypeService _categoryTypes;
        /// <summary>
        /// The snapshot itself is kept, and each method reads .Value. The save endpoints modify
        /// objects reachable from .Value and then pass that whole Value to the save service.
        /// </summary>
        private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettings;
        private readonly IWebRequesterHelperService _helperSvc;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionsController"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="categoryTypes">The services.</param>
        /// <param name="aiDiagnosticsSettingsModelOptions">AI diagnostics settings model options.</param>
        /// <param name="aIDiagnosticsResult">AI diagnostics result</param>
        /// <param name="agentSettings">Agent settings</param>
        /// <param name="helperSvc">Web request helper service</param>
        public ActionsController(
            ILogger<ActionsController> logger,
            CategoryTypeService categoryTypes,
            IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
            AIDiagnosticsResult aIDiagnosticsResult,
            IOptionsSnapshot<AgentSettingsModel> agentSettings,
            IWebRequesterHelperService helperSvc)
            : base(logger)
        {
            this._aIDiagnosticsResult = aIDiagnosticsResult;
            this._categoryTypes = categoryTypes;
            // Value is read immediately, so a null options argument fails here with a
            // NullReferenceException rather than the ArgumentNullException used for the last two
            // parameters.
            this._aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
            this._agentSettings = agentSettings ?? throw new ArgumentNullException(nameof(agentSettings));
            this._helperSvc = helperSvc ?? throw new ArgumentNullException(nameof(helperSvc));
        }

        /// <summary>
        /// Clears the AI Diagnostics error state by resetting StatusCode to Normal.
        /// </summary>
        /// <param name="aIDiagnosticsResult">AI diagnostics result from dependency injection</param>
        /// <param name="saveProtectedSettingsService">Protected settings save service</param>
        /// <returns>ApiCollection indicating success or failure</returns>
        [Route("clearaidiagnostics"), HttpPost]
        public async Task<IActionResult> ClearAiDiagnostics(
            [FromServices] AIDiagnosticsResult aIDiagnosticsResult,
            [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            // Any failure in this block, including a failed save, is logged and turned into a 500
            // response.
            try
            {
                this._logger.LogInformation("Clearing AI Diagnostics error state");

                // Set to Normal status and add clear timestamp
                aIDiagnosticsResult.IsManuallyCleared = true;
                aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Normal;
                aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
                // The UTC timestamps set here describe the in-memory result. The persisted record
                // of the clear is the ClearTime string written below.
                aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

                // Local time with its offset: the round-trip "O" format keeps the offset in the
                // stored string, unlike the UTC values set on the result above.
                var clearTimeStamp = DateTimeOffset.Now;
                this._aiDiagnosticsSettingsModel.ClearTime = clearTimeStamp.ToString("O"); // Store as ISO 8601 string

                // Save the protected settings
                await saveProtectedSettingsService.SaveAsync(this._aiDiagnosticsSettingsModel).ConfigureAwait(false);

                // Same envelope shape that GetApiCollection produces, with an empty data item. The
                // null-conditional guards only FileVersionInfo, not the assembly lookup.
                var apiCollectionClear = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto>(1)
                        {
                            new ItemDto
                            {
                                // An empty anonymous object, so the single item serializes with an
                                // empty data object.
                                Data = new { }
                            }
                        },
                        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)?.FileVersion ?? string.Empty
                    }
                };

                return Ok(apiCollectionClear);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error clearing AI Diagnostics state");
                // The response body is a fixed message with no exception text; the details go only
                // to the log.
                return StatusCode(500, "Failed to clear AI diagnostics state");
            }
        }

        #region AI Diagnostics

        /// <summary>
        /// The work is synchronous, which is why results are wrapped with Task.FromResult. Any
        /// exception, including null arguments from validation, is caught and a fallback object
        /// with the same property names and an Error status is returned instead.
        /// </summary>
        protected override async Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                // The category name is used only for the non-null check in
                // ValidateArgsAndConnection.
                var categoryName = _categoryTypes.AiDiagnostics.Name;
                // Throws ArgumentNullException for any null argument. The catch below turns that
                // into the error view model.
                ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                this._logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

                // Check if AI Diagnostics is properly configured
                var aiEnabled = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

                // Parse analysis text to extract sections
                var analysisResult = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

                // The anonymous property names become the field names the view receives, and the
                // fallback object below mirrors them.
                var data = new
                {
                    StatusCode = _aIDiagnosticsResult.StatusCode,
                    StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                    StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                    StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                    LastScanTimestamp = _aIDiagnosticsResult.Timestamp,
                    LastScanRelative = _aIDiagnosticsResult.Timestamp == default ? "Never" : GetRelativeTime(_aIDiagnosticsResult.Timestamp),
                    ScanningInterval = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                    AIEnabled = aiEnabled,
                    HasAnalysisResult = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                    WhatWentWrong = analysisResult.WhatWentWrong,
                    WhyItMatters = analysisResult.WhyItMatters,
                    NextSteps = analysisResult.NextSteps,
                    RawAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
                };

                return await Task.FromResult(data);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI Diagnostics details");

                // The fallback reports a hard-coded 300 second interval instead of the configured
                // one, and puts the exception message into RawAnalysis.
                return await Task.FromResult((object)new
                {
                    StatusCode = ResourceStatusCodeDto.Error,
                    StatusText = "Error",
                    StatusClass = "error",
                    StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                    LastScanTimestamp = DateTime.UtcNow,
                    LastScanRelative = "Error",
                    ScanningInterval = 300,
                    AIEnabled = false,
                    HasAnalysisResult = false,
                    WhatWentWrong = "Failed to load AI diagnostics details",
                    WhyItMatters = string.Empty,
                    NextSteps = string.Empty,
                    RawAnalysis = $"Error: {ex.Message}"
                });
            }
        }

        /// <summary>
        /// Builds the certificate view from certificates the helper service holds in memory for
        /// this application and web service. The first certificate is treated as the leaf and the
        /// last as the root, and only the leaf drives the alert status and message. Nothing here
        /// catches exceptions; unknown names throw ArgumentException to the caller.
        /// </summary>
        protected override Task<object> GetWebServiceCertificateDetailsViewModelAsync(string resourceName, string applicationName)
        {
            var categoryName = CategoryTypeService.Certificate.Name;
            // appId is null when no application name matches, and the web service lookup below
            // then compares against that null id.
            var appId = _agentSettings.Value.Monitoring.Applications.FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;
            var ws = _agentSettings.Value.Monitoring.WebServices.FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId);
            // This check runs before the application check, so the web service lookup has already
            // been done with whatever appId resolved to.
            if (ws == null)
            {
                throw new ArgumentException($"WebService '{resourceName}' not found");
            }

            if (!appId.HasValue)
            {
                throw new ArgumentException($"Application '{applicationName}' not found");
            }

            // The result may be null or empty. In that case the alert stays null, the icon, title
            // and comment stay empty, and the chain list is empty, but the view model is still
            // returned.
            var certificates = _helperSvc.GetCertificatesFromMemory(appId.Value, resourceName);

            // Local time. Both the expiry test and the remaining-day thresholds are measured from
            // this value.
            var evaluationTime = DateTime.Now;

            var icon = "";
            var title = "";
            var errorComment = string.Empty;
            CertificateAlert certificateAlert = null;
            var certificateChain = new List<dynamic>();

            // The null-conditional makes a null list compare as false, so a null list and an empty
            // list are handled the same way.
            if (certificates?.Count > 0)
            {
                // The alert below is computed from this certificate only; the other chain entries
                // are just listed.
                var leafCertificate = certificates.First();

                foreach (var certificate in certificates)
                {
                    var chainText = string.Empty;
                    string chainPosition;
                    // Compares each entry with Last() using ==. A single-certificate list
                    // therefore shows its only certificate as root, with no chain arrow.
                    if (certificate == certificates.Last())
                    {
                        chainPosition = "<i class=\"far fa-fw fa-server\"></i> root";
                    }
                    else
                    {
                        // Entries other than the root get an upward arrow linking them to the next
                        // certificate.
                        chainText = "<div title=\"Build chain\" class=\"text-center\"><i class=\"far fa-2x fa-arrow-alt-up text-success\"></i></div>";
                        chainPosition = "<i class=\"far fa-fw fa-link\"></i> chain";
                    }

                    // NotBeforeRaw and NotBefore, and likewise the NotAfter pair, carry the same
                    // "u" universal sortable text.
                    certificateChain.Add(new
                    {
                        Symbol = chainText,
                        Position = chainPosition,
                        Subject = certificate.CommonName ?? string.Empty,
                        NotBeforeRaw = certificate.NotBefore.ToString("u"),
                        NotAfterRaw = certificate.NotAfter.ToString("u"),
                        NotBefore = certificate.NotBefore.ToString("u"),
                        NotAfter = certificate.NotAfter.ToString("u"),
                        CertificateThumbprint = certificate.Thumbprint ?? string.Empty,
                        CertificateFriendlyName = certificate.FriendlyName ?? string.Empty,
                        CertificateVerified = certificate.CertificateVerified,
                        SignatureAlgorithm = certificate.SignatureAlgorithm ?? string.Empty,
                        Archived = certificate.CertificateArchived,
                        Issuer = certificate.Issuer ?? string.Empty
                    });
                }

                certificateAlert = new CertificateAlert();
                // Expired leaf: the status is always Error here, whatever the thresholds are.
                if (leafCertificate.NotAfter < evaluationTime)
                {
                    var expiry = evaluationTime - leafCertificate.NotAfter;
                    expiry = FixPrintTime(expiry);
                    // Appends to whatever Expire already holds on a new alert. The elapsed time is
                    // rounded first by FixPrintTime.
                    certificateAlert.Expire += $"This certificate expired {Libraries.Common.Generic.TimeSpans.ToReadableString(expiry)} ago.";
                    certificateAlert.ExpireStatus = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                    if (leafCertificate != null)
                    {
                        if (leafCertificate.Errors?.Count > 0)
                        {
                            // Aggregate without a seed nests the markup. For errors ["A","B","C"],
                            // the first step gives "<strong>A<br/>B</strong>" and the second gives
                            // "<strong><strong>A<br/>B</strong><br/>C</strong>". A single error is
                            // returned as-is, with no markup.
                            errorComment = leafCertificate.Errors.Aggregate((string prev, string next) =>
                            {
                                return $"<strong>{prev}<br/>{next}</strong>";
                            });
                        }
                    }
                }
                else
                {
                    // Not yet expired, so the span is positive and equals the time left until
                    // NotAfter.
                    var expiry = leafCertificate.NotAfter - evaluationTime;

                    // Recorded certificate errors force Error even when many days remain, and they
                    // skip the day thresholds entirely.
                    if (leafCertificate != null && leafCertificate.Errors != null && leafCertificate.Errors.Count > 0)
                    {
                        errorComment = leafCertificate.Errors.Aggregate((string prev, string next) =>
                        {
                            return $"<strong>{prev}<br/>{next}</strong>";
                        });

                        certificateAlert.ExpireStatus = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                    }
                    else
                    {
                        // The error threshold is tested first, so a span under both limits is
                        // Error. With error 7 and warning 30, 10 days left gives Warning, 5 days
                        // gives Error, and 40 days leaves the status unchanged.
                        if (expiry.TotalDays < ws.Request.HttpsCertificateErrorDays)
                        {
                            certificateAlert.ExpireStatus = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                        }
                        else if (expiry.TotalDays < ws.Request.HttpsCertificateWarningDays)
                        {
                            certificateAlert.ExpireStatus = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                        }
                    }

                    // Rounding happens after the threshold comparison, so the thresholds see the
                    // unrounded span.
                    expiry = FixPrintTime(expiry);
                    certificateAlert.Expire += $"The certificate expires in {Libraries.Common.Generic.TimeSpans.ToReadableString(expiry)}";

                }

                // Sets the icon, the title and the alert's AlertType from ExpireStatus. A status
                // outside Normal, Warning and Error leaves the icon and title empty.
                GetCertificateIcon(ref certificateAlert, ref icon, ref title);
                // errorComment is still empty only when the leaf had no recorded errors.
                if (string.IsNullOrWhiteSpace(errorComment))
                {
                    errorComment = $"Certificate is OK";
                    // Covers a leaf with no errors whose remaining days fall under a threshold.
                    if (certificateAlert.ExpireStatus != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Normal) errorComment += $", but breaches the evaluation thresholds";
                }
            }

            // The thresholds are echoed so the view can show the limits the status was judged
            // against.
            var data = new
            {
                Name = resourceName,
                ApplicationName = applicationName,
                ResourceType = categoryName,
                ProtocolInfo = ws.Uri,
                Description = ws.Description,
                Icon = icon,
                Title = title,
                CertificateAlert = certificateAlert,
                WebResponse = $"<i class=\"far fa-fw fa-info-circle\"></i> {errorComment}",
                CertificateChain = certificateChain,
                Threshold = new
                {
                    Warning = ws.Request.HttpsCertificateWarningDays,
                    Error = ws.Request.HttpsCertificateErrorDays
                }
            };

            return Task.FromResult((object)data);
        }

        /// <summary>
        /// Returns the current certificate options for the edit form. Unlike the details view,
        /// there is no separate application check, so an unknown application name ends in the web
        /// service error.
        /// </summary>
        protected override Task<object> GetWebServiceCertificateEditViewModelAsync(string resourceName, string applicationName)
        {
            var appId = _agentSettings.Value.Monitoring.Applications.FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;
            var ws = _agentSettings.Value.Monitoring.WebServices.FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId);
            if (ws == null)
            {
                throw new ArgumentException($"WebService '{resourceName}' not found");
            }

            var data = new
            {
                WebService = new
                {
                    Name = ws.Name,
                    ApplicationName = applicationName,
                    ResourceType = CategoryTypeService.Certificate.Name,
                    Description = ws.Description ?? string.Empty,
                    ProtocolInfo = ws.Uri,
                    WarningLimit = ws.Request.HttpsCertificateWarningDays,
                    ErrorLimit = ws.Request.HttpsCertificateErrorDays,
                    HttpsForce = ws.Request.HttpsForce,
                    HttpsAllowInvalid = ws.Request.HttpsAllowInvalid,
                    HttpsEvaluateCertificate = ws.Request.HttpsEvaluateCertificate
                }
            };

            return Task.FromResult((object)data);
        }

        /// <summary>
        /// Saves the certificate-related options of one web service. Validation uses the category
        /// name sent by the client, while SaveWebServices fixes the category to the web service
        /// type.
        /// </summary>
        [HttpPost, Route("saveWebServicesCertificate")]
        public async Task<IActionResult> SaveWebServicesCertificate(
            [FromBody] ActionPostRequestDto data,
            [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            try
            {
                // The second argument of ThrowIfNull is a parameter name. Either failure is caught
                // below and returned as a 500 that includes the exception message.
                ArgumentNullException.ThrowIfNull(data, nameof(data));
                ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

                ValidateArgsAndConnection(data.ResourceName, data.CategoryName, data.ApplicationName);

                // Property names are matched ignoring case, and numbers may arrive as strings, so
                // {"warningLimit":"30"} binds WarningLimit to 30.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
                };

                // A JSON literal null deserializes to null. That becomes an
                // InvalidOperationException and a 500 response.
                var payload = JsonSerializer.Deserialize<SaveCertificatePayloadVm>(data.Data, options)
                    ?? throw new InvalidOperationException("Deserialized web service certificate data is invalid.");

                var appId = _agentSettings.Value.Monitoring.Applications
                    .FirstOrDefault(a => string.Equals(a.Name, data.ApplicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;

                var webService = _agentSettings.Value.Monitoring.WebServices
                                .FirstOrDefault(ws => ws.Name == data.ResourceName && ws.ApplicationId == appId);

                // A missing web service is answered with 404 rather than an exception.
                if (webService == null)
                {
                    return NotFound($"WebService '{data.ResourceName}' not found");
                }

                // Only these four values are written, directly on the object held in the settings
                // snapshot, before the whole settings object is saved.
                webService.Request.HttpsCertificateWarningDays = payload.WarningLimit;
                webService.Request.HttpsCertificateErrorDays = payload.ErrorLimit;
                webService.Request.HttpsForce = payload.HttpsForce;
                webService.Request.HttpsAllowInvalid = payload.HttpsAllowInvalid;

                await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);

                // The response item's data is the updated web service object itself.
                return Ok(GetApiCollection(webService));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving certificate thresholds");
                return StatusCode(500, "Failed to save certificate thresholds: " + ex.Message);
            }
        }

        /// <summary>
        /// The method builds a JSON document that is sent back to the caller and to the browser.
        /// </summary>
        [HttpPost, Route("saveWebServices")]
        public async Task<IActionResult> SaveWebServices(
            [FromBody] ActionPostRequestDto data,
            [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            // Same flow as SaveWebServicesCertificate, but it updates a wider set of request and
            // response options.
            try
            {
                ArgumentNullException.ThrowIfNull(data, nameof(data));
                ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

                // The category passed to validation is fixed to the web service type, not taken
                // from the request.
                ValidateArgsAndConnection(data.ResourceName, CategoryTypeService.WebService.Name, data.ApplicationName);

                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
                };

                var payload = JsonSerializer.Deserialize<SaveWebServicePayloadVm>(data.Data, options)
                    ?? throw new InvalidOperationException("Deserialized web service data is invalid.");

                var appId = _agentSettings.Value.Monitoring.Applications
                    .FirstOrDefault(a => string.Equals(a.Name, data.ApplicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;

                var webService = _agentSettings.Value.Monitoring.WebServices
                                .FirstOrDefault(ws => ws.Name == data.ResourceName && ws.ApplicationId == appId);

                if (webService == null)
                {
                    return NotFound($"WebService '{data.ResourceName}' not found");
                }

                // Only Description keeps its old value when the payload omits it. Every other
                // assignment below takes whatever the payload holds, including its defaults for
                // properties absent from the JSON.
                webService.Description = payload.Description ?? webService.Description;
                webService.PollingInterval = payload.PollingInterval;
                webService.Request.HttpsCertificateWarningDays = payload.WarningLimit;
                webService.Request.HttpsCertificateErrorDays = payload.ErrorLimit;
                webService.Request.Timeout = payload.RequestTimeout;
                webService.Request.AllowRetries = payload.AllowRetries;
                webService.Request.RetryCount = payload.NumberOfRetries;
                webService.Response.WarningTimeEnabled = payload.WarningTimeEnabled;
                webService.Response.WarningSamplesCount = payload.WarningSamplesCount;
                webService.Response.WarningTime = payload.WarningTime;
                webService.Response.ErrorTimeEnabled = payload.ErrorTimeEnabled;
                webService.Response.ErrorSamplesCount = payload.ErrorSamplesCount;
                webService.Response.ErrorTime = payload.ErrorTime;
                webService.Request.HttpsForce = payload.HttpsForce;
                webService.Request.HttpsAllowInvalid = payload.HttpsAllowInvalid;

                // Persists the whole agent settings object, not just this web service entry.
                await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);

                return Ok(GetApiCollection(webService));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving web service configuration");
                return StatusCode(500, "Failed to save web service configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// There is no try/catch here, so the NullReferenceException for a missing web service
        /// reaches the caller.
        /// </summary>
        protected override Task<object> GetWebServiceDetailsViewModelAsync(string resourceName, string applicationName)
        {
            var appId = _agentSettings.Value.Monitoring.Applications.FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;

            var webService = _agentSettings.Value.Monitoring.WebServices.FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId);

            if (webService == null)
            {
                throw new NullReferenceException("Unable to find the settings for the resource : " + resourceName);
            }

            // appId is passed even when no application matched, in which case it is null. The last
            // argument selects the "Details" variant of the shared helper's output.
            var data = WebRequesterHelper.GetWebServiceDetails(appId, resourceName, applicationName, webService, "Details");

            return Task.FromResult((object)data);
        }

        protected override Task<object> GetWebServiceEditViewModelAsync(string resourceName, string applicationName)
        {
            var appId = _agentSettings.Value.Monitoring.Applications.FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.OrdinalIgnoreCase))?.ApplicationId;

            var webService = _agentSettings.Value.Monitoring.WebServices.FirstOrDefault(ws => ws.Name == resourceName && ws.ApplicationId == appId);

            if (webService == null)
            {
                throw new NullReferenceException("Unable to find the settings for the resource : " + resourceName);
            }

            // Same helper call as the details view model, but with the "Edit" variant.
            var data = WebRequesterHelper.GetWebServiceDetails(appId, resourceName, applicationName, webService, "Edit");

            return Task.FromResult((object)data);
        }

        /// <summary>
        /// Only null checks: empty or whitespace names pass. Because ThrowIfNull takes a parameter
        /// name as its second argument, these message texts are reported as the parameter name.
        /// </summary>
        private void ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
            ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
            ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");
        }

        /// <summary>
        /// Wraps data in the single-item collection envelope used by the save endpoints. With no
        /// data it uses an empty object, and if the assembly lookup yields null it falls back to
        /// the executing assembly's location.
        /// </summary>
        private ApiCollectionDto GetApiCollection(object data = null)
        {
            return new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>(1)
                    {
                        new ItemDto
                        {
                            Data = data ?? new { }
                        }
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())?.Location ?? Assembly.GetExecutingAssembly().Location).FileVersion
                              ?? string.Empty
                }
            };
        }

        /// <summary>
        /// Validates if AI Diagnostics is properly configured and enabled.
        /// </summary>
        private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
        {
            // A disabled configuration is reported as not configured, whatever the other settings
            // hold.
            if (!settings.Enabled)
            {
                return false;
            }

            // Check required settings
            if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
            {
                return false;
            }

            // Validate provider-specific requirements
            var provider = settings.Provider?.ToLowerInvariant() ?? "azure";
            // A null provider counts as "azure", and names are compared in lower case. "OpenAI"
            // with an API key gives true, "ollama" needs only an endpoint, and any unrecognised
            // provider gives false.
            return provider switch
            {
                "azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
                "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
                "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
                _ => false
            };
        }

        /// <summary>
        /// Parses AI analysis text to extract the three main sections.
        /// </summary>
        private (string WhatWentWrong, string WhyItMatters, string NextSteps) ParseAIAnalysis(string analysis)
        {
            // Splits the analysis into three sections by heading lines. Text before the first
            // heading goes to the first section, and each heading closes the section before it. A
            // later heading of the same kind replaces the earlier one's content.
            if (string.IsNullOrEmpty(analysis))
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            // Splitting on '\n' alone leaves any '\r' at line ends; the Trim below removes it.
            var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            var whatWentWrong = string.Empty;
            var whyItMatters = string.Empty;
            var nextSteps = string.Empty;

            var currentSection = string.Empty;
            var currentContent = new System.Text.StringBuilder();

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                // Any of these three prefixes, in any case, opens the "what" section. The text
                // after the colon on the same line becomes its first content.
                if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
                {
                    // Stores the section collected so far before switching to the new one.
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "what";
                    currentContent.Clear();
                    // The heading always contains a colon, so IndexOf finds it and the Substring
                    // keeps only the text after it.
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "why";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "next";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (!string.IsNullOrEmpty(currentSection))
                {
                    currentContent.AppendLine(trimmedLine);
                }
                else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
                {
                    currentSection = "what";
                    currentContent.AppendLine(trimmedLine);
                }
            }

            // Set the last section
            if (!string.IsNullOrEmpty(currentSection))
            {
                SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
            }

            return (whatWentWrong, whyItMatters, nextSteps);
        }

        /// <summary>
        /// Unavailable is the only non-success status with its own text; unlisted values show
        /// "Unknown".
        /// </summary>
        private string GetStatusText(ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                ResourceStatusCodeDto.Normal => "Healthy",
                ResourceStatusCodeDto.Warning => "Warning",
                ResourceStatusCodeDto.Error => "Error",
                ResourceStatusCodeDto.Unavailable => "Unavailable",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Section keys other than "what", "why" and "next" are ignored, leaving all three outputs
        /// unchanged.
        /// </summary>
        private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
        {
            switch (section)
            {
                case "what":
                    whatWentWrong = content;
                    break;
                case "why":
                    whyItMatters = content;
                    break;
                case "next":
                    nextSteps = content;
                    break;
            }
        }

        /// <summary>
        /// Every status other than Normal and Warning, including Unavailable, maps to the "error"
        /// style.
        /// </summary>
        private string GetStatusClass(ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                ResourceStatusCodeDto.Normal => "healthy",
                ResourceStatusCodeDto.Warning => "warning",
                _ => "error"
            };
        }

        private string GetStatusIcon(ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                ResourceStatusCodeDto.Normal => "<i class=\"fas fa-fw fa-check-circle\"></i>",
                ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
                ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
                _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
            };
        }

        /// <summary>
        /// Expects a UTC timestamp because it subtracts from DateTime.UtcNow. Each unit is
        /// truncated: 90 minutes gives TotalHours 1.5, which prints "1 hour ago".
        /// </summary>
        private string GetRelativeTime(DateTime timestamp)
        {
            var timeSpan = DateTime.UtcNow - timestamp;

            // A timestamp in the future gives a negative span, which also lands here as "Just
            // now".
            if (timeSpan.TotalMinutes < 1)
            {
                return "Just now";
            }

            if (timeSpan.TotalMinutes < 60)
            {
                return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";
            }

            if (timeSpan.TotalHours < 24)
            {
                return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";
            }

            if (timeSpan.TotalDays < 7)
            {
                return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";
            }

            // Anything a week old or older shows the absolute date in invariant culture instead of
            // a relative time.
            return timestamp.ToString("MMM dd, yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Picks the precision passed to TimeSpans.Floor: 0 for spans over 10 days and 1 otherwise.
        /// For example, 12 days uses 0 and 3 days uses 1.
        /// </summary>
        private TimeSpan FixPrintTime(TimeSpan ts)
        {
            if (ts.TotalDays > 10)
            {
                ts = Libraries.Common.Generic.TimeSpans.Floor(ts, 0);
            }
            else
            {
                ts = Libraries.Common.Generic.TimeSpans.Floor(ts, 1);
            }

            return ts;
        }

        /// <summary>
        /// Besides setting the icon and title, this writes AlertType onto the alert object. A
        /// status outside the three handled values leaves all three unchanged.
        /// </summary>
        private void GetCertificateIcon(ref CertificateAlert certificateAlert, ref string icon, ref string title)
        {
            if (certificateAlert.ExpireStatus == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Normal)
            {
                icon = "<i class=\"far fa-fw fa-check-circle\"></i>";
                certificateAlert.AlertType = "alert-success";
                title = "OK";
            }
            else if (certificateAlert.ExpireStatus == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning)
            {
                icon = "<i class=\"far fa-fw fa-exclamation-triangle\"></i>";
                certificateAlert.AlertType = "alert-warning";
                title = "Warning";
            }
            else if (certificateAlert.ExpireStatus == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error)
            {
                icon = "<i class=\"far fa-fw fa-times-circle\"></i>";
                certificateAlert.AlertType = "alert-danger";
                title = "Error";
            }
        }

        #endregion
    }
}
