/*
 * Serves the agent's web API. Most endpoints check authentication first, then take one of two
 * paths. Source and Graph read live state from the SourceManager shared with Core and the work
 * items. Details, Edit, Save and CertificateInformation each read the settings file afresh through
 * ReadSettings, so they see the saved configuration rather than the running one. Writes go through
 * SaveConfigToFile, which updates the shared service settings, writes the file and reloads the
 * source manager. Web services are found by name and application through FindWebService, and the
 * category name decides which actions, templates and thresholds apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.FileFolder.Helpers;
using Gallerel.MonitoringAgent.WebServices.Contracts;
using Gallerel.MonitoringAgent.WebServices.Helpers;
using Gallerel.MonitoringAgent.WebServices.Models;
using Gallerel.MonitoringAgent.WebServices.Models.Data;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Settings;
using Newtonsoft.Json;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using WebService = Gallerel.MonitoringAgent.WebServices.Models.WebService;

namespace Gallerel.MonitoringAgent.WebServices
{
    /// <summary>
    /// The agent's web API. Source and the charts read the web services the work items keep up to
    /// date; the actions read and write the settings file.
    /// </summary>
    public class ServiceApi : MonitoringAgentServiceApiBase, IWebServicesContract
    {
        /// <summary>
        /// Graph's axis choice and GetStatistics do not name this value. It falls to their default
        /// branches, so it yields a minute axis and the latest samples, as a null or unknown range
        /// does.
        /// </summary>
        private const string TimeRangeLast = "last";

        /// <summary>
        /// The source manager Core created and its work items use. Graph reads its active web
        /// services, and SaveConfigToFile reloads it after every write.
        /// </summary>
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// The shared service settings. Graph and SaveConfigToFile cast it to
        /// ExtendedServiceSettings, and CertificateInformation passes it by reference to
        /// WebRequester.
        /// </summary>
        private IServiceSettings _settings;

        public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            _sourceManager = sourceManager;
            _settings = settings;
        }

        #region Actions

        /// <summary>
        /// Returns the resource actions of one category. A filter that matches neither category
        /// yields an empty list. Both categories offer an action named Edit, and Edit and Save
        /// later branch on the category to tell them apart.
        /// </summary>
        public static List<Action> GetActions(string filter = "")
        {
            // One field list is shared by the actions. Its names match the parameters the handlers
            // below take.
            var fields = ResourceFields();
            var actions = new List<Action>();

            if (Strings.Compare(filter, WebServicesCategoryName.WEBSERVICE, true))
            {
                actions.Add(new Action { ActionId = Guid.Parse("6E1F0B5A-2C4D-4B8E-9A3F-1D7C5E2B8A41"), Name = "Details", DisplayName = "Details", Description = "Show the settings of the Web Service", Method = "GET", Fields = fields });
                actions.Add(new Action { ActionId = Guid.Parse("9A2C4E6B-8D1F-4A3C-B5E7-2F9D1C3B5A62"), Name = "Edit", DisplayName = "Edit thresholds", Description = "Edit the thresholds of the Web Service", Method = "GET", Fields = fields });
            }
            else if (Strings.Compare(filter, WebServicesCategoryName.CERTIFICATE, true))
            {
                actions.Add(new Action { ActionId = Guid.Parse("3D5F7A9C-1B2E-4C6D-8E0F-4A6B8C1D3E83"), Name = "CertificateInformation", DisplayName = "Details", Description = "Show the certificate chain of the Web Service", Method = "GET", Fields = fields });
                actions.Add(new Action { ActionId = Guid.Parse("B7C9E1F3-5A4D-4E2B-9C8A-6D1F3E5A7B94"), Name = "Edit", DisplayName = "Edit thresholds", Description = "Edit the certificate thresholds of the Web Service", Method = "GET", Fields = fields });
            }

            return actions;
        }

        public override ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            // A filter with no actions still answers OK, with an empty collection.
            return Response_Ok_WithEtag(CreateCollection_MultipleOk(GetActions(filter)));
        }

        #endregion

        #region Source

        public override Source Source()
        {
            if (!IsAuthenticated()) { return Source_Unauthorized(); }

            // Unlike most endpoints here, a failure is logged and rethrown rather than turned into
            // a 500 collection.
            try
            {
                return Source_Ok_WithEtag(_sourceManager.GetSource());
            }
            catch (Exception err)
            {
                LogError("Problem to get Source", err);
                throw;
            }
        }

        #endregion

        #region Metrics

        public ApiCollection Metrics(string filter = "")
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            // Only the web service category has a chart action. Any other filter gets an OK
            // response with no items.
            var actions = new List<Action>();
            if (Strings.Compare(filter, WebServicesCategoryName.WEBSERVICE, true))
            {
                actions.Add(new Action { ActionId = Guid.Parse("2B4E9D56-157F-487B-92D2-E25D2658CD58"), Name = "Metrics_Chart", DisplayName = "Response time chart", Description = "Show the response time chart", Method = "GET", Fields = ResourceFields() });
            }

            return Response_Ok_WithEtag(CreateCollection_MultipleOk(actions));
        }

        /// <summary>
        /// The chart the Web Client draws; it fetches the points with Graph.
        /// </summary>
        public ApiCollection Metrics_Chart(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }
            // Rewrites the three route values in place through the base helper before they are
            // compared or used for lookups.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (!Strings.Compare(categoryName, WebServicesCategoryName.WEBSERVICE, true))
            {
                return Response_BadRequest("400", "Bad Category", $"The Category '{categoryName}' has no response time chart");
            }

            // The chart descriptor starts on "past hour". Each TimeRanges entry is one of the
            // strings GetStatistics switches on and Graph picks its axis unit from.
            var data = new
            {
                Name = "Response time chart",
                MetricType = "chart",
                DisplayMetadata = new { Icon = "fa-heartbeat", Title = "Response time for " + resourceName },
                DisplayOptions = new { graphType = "line", timerange = "past hour", Height = new { minHeight = "200px" } },
                GraphTypes = new List<string> { "line" },
                TimeRanges = new List<string> { "past 15 min", "past hour", "past day", "past week", TimeRangeLast }
            };

            return Response_Ok_WithEtag(new Collection { Items = new List<Item> { new Item { Data = data } }, Template = new Template { data = new List<object> { null } } });
        }

        /// <summary>
        /// Answers with exactly the chart descriptor Metrics_Chart builds, authentication check
        /// included.
        /// </summary>
        public ApiCollection Metrics_Graph(string resourceName, string categoryName, string applicationName)
        {
            return Metrics_Chart(resourceName, categoryName, applicationName);
        }

        /// <summary>
        /// Response times of the requested web services over the requested time range: the
        /// minute, quarter or two-hour slots of their metrics, or for "last" the latest samples.
        /// </summary>
        public ApiCollection Graph(string graphActionJson)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }

            try
            {
                // Missing or malformed JSON throws here and ends in the 500 response below.
                var graphAction = JsonConvert.DeserializeObject<GraphAction>(graphActionJson);
                // Options may be absent, leaving timeRange null. That gives a minute axis and, in
                // GetStatistics, the latest samples. The axis unit is "hour" for "past day", "day"
                // for "past week" and "minute" for all else.
                var timeRange = graphAction.Options?.TimeRange;
                var response = new GraphLineResponse
                {
                    Name = "Response time",
                    Labels = new List<double>(),
                    Datasets = new List<ILineDataSet>(),
                    Options = new
                    {
                        scales = new
                        {
                            xAxes = new[] { new { type = "time", time = new { unit = timeRange == "past day" ? "hour" : timeRange == "past week" ? "day" : "minute" } } },
                            yAxes = new[] { new { scaleLabel = new { display = true, labelString = "Milliseconds" } } }
                        }
                    }
                };

                // A request with no resources returns an empty chart rather than an error.
                foreach (var resource in graphAction.Resources ?? new List<SimpleResource>())
                {
                    // Looks up the running web service, not the one in the settings file, using
                    // the application list of the shared settings. An unknown name, or a category
                    // other than web service, is skipped without error.
                    var webService = FindWebService(_sourceManager._activeWebServices, ((ExtendedServiceSettings)_settings).Applications, resource.Name, resource.ApplicationName);
                    if (webService == null || !Strings.Compare(resource.CategoryName, WebServicesCategoryName.WEBSERVICE, true))
                        continue;

                    // Polls every 50 ms while the web service's work item is updating, so the
                    // history below is read only once the update has finished. The request thread
                    // blocks meanwhile.
                    while (webService.Updating)
                    {
                        Thread.Sleep(50);
                    }

                    // The time range is passed exactly as received. A spelling outside
                    // GetStatistics' cases gets the latest samples.
                    var history = GetStatistics(webService, timeRange);
                    // Only the first resource found sets the x values. Later resources add data
                    // sets against the same labels, so their points line up by index. SpecifyKind
                    // relabels each LogDateTime as UTC without converting it, and the result
                    // becomes epoch milliseconds as a double.
                    if (response.Labels.Count == 0)
                    {
                        response.Labels = history.Select(s => (double)new DateTimeOffset(DateTime.SpecifyKind(s.LogDateTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds()).ToList();
                    }

                    var settings = (ExtendedServiceSettings)_settings;
                    // The helper builds the line data from the history, and every data set gets
                    // the same green colour.
                    var dataSet = WebServicesHelper.ConvertFreeToLineIntDataSet(ref settings, history);
                    response.Datasets.Add(DataSetHelper.SetColor(dataSet, DefaultColors.Green));
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(response));
            }
            catch (Exception err)
            {
                LogError("Failed to create the graph", err);
                return Response_InternalServerError("500", "Exception", "Failed to create the graph.\r\n" + err.Message);
            }
        }

        /// <summary>
        /// Picks the history for a time range. "past 15 min" keeps the last 15 PastHour entries: 60
        /// entries skip 45, while 10 entries give Math.Max(0, -5) = 0 and keep all 10. Any other
        /// unnamed range, "last" included, returns the latest-sample history.
        /// </summary>
        private static List<IStatistic> GetStatistics(WebService webService, string timeRange)
        {
            var metrics = webService.ResponseTimesMetrics;
            switch (timeRange)
            {
                case "past 15 min":
                    var pastHour = metrics.PastHour.GetData();
                    return pastHour.Skip(Math.Max(0, pastHour.Count - 15)).ToList();
                case "past hour":
                    return metrics.PastHour.GetData();
                case "past day":
                    return metrics.PastDay.GetData();
                case "past week":
                    return metrics.PastWeek.GetData();
                default:
                    return webService.ResponseTimesLastHistory.GetData();
            }
        }

        #endregion

        #region Actions on resources

        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // Only web services have details. Any other category answers 404, where Edit and Save
            // answer 400.
            if (!Strings.Compare(categoryName, WebServicesCategoryName.WEBSERVICE, true))
            {
                return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
            }

            // The callback sets the fields specific to this view after ViewWebService has filled
            // the common ones.
            return ViewWebService(resourceName, categoryName, applicationName, "WebServiceDetails", viewModel =>
            {
                viewModel.Title = "Details";
                viewModel.Details = true;
            });
        }

        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            string template;
            // The category picks the template only. Both categories render the same
            // ViewModels.WebService built from the saved web service.
            if (Strings.Compare(categoryName, WebServicesCategoryName.WEBSERVICE, true))
                template = "WebServiceEdit";
            else if (Strings.Compare(categoryName, WebServicesCategoryName.CERTIFICATE, true))
                template = "CertificateEdit";
            else
                return Response_BadRequest("400", "Bad Category", $"The Category '{categoryName}' does not match any of the Categories implementing the Edit action");

            return ViewWebService(resourceName, categoryName, applicationName, template, viewModel =>
            {
                viewModel.Title = "Edit";
                viewModel.CallbackOperationName = "Save";
            });
        }

        /// <summary>
        /// Reads the settings file on every call, so the view shows saved values even if the
        /// running agent has not reloaded them. A missing web service throws into the catch and
        /// becomes a 500 whose message asks the caller to retry later.
        /// </summary>
        private ApiCollection ViewWebService(string resourceName, string categoryName, string applicationName, string template, System.Action<ViewModels.WebService> fill)
        {
            try
            {
                var settingsModel = ReadSettings();
                var webService = FindWebService(settingsModel.WebServices, settingsModel.Applications, resourceName, applicationName)
                    ?? throw new Exception($"Could not find a Web Service named '{resourceName}' in the application '{applicationName}'. Someone may have recently changed the configuration; wait a while, then retry the operation.");

                var viewModel = new ViewModels.WebService(webService)
                {
                    Name = webService.Name,
                    CategoryName = categoryName,
                    Description = webService.Description,
                    ApplicationName = applicationName
                };
                // Runs after the common fields are set, so the caller may overwrite them.
                fill(viewModel);

                return Response_Ok_WithEtag(new Collection { Items = new List<Item> { new Item { Data = viewModel } }, Template = GetTemplate(template) });
            }
            catch (Exception err)
            {
                LogError($"Failed to show '{resourceName}'", err);
                return Response_InternalServerError("500", "Exception", $"Failed to show '{resourceName}'.\r\n{err.Message}");
            }
        }

        /// <summary>
        /// Saves the thresholds an Edit form sent: the whole set for a Web Service, the certificate
        /// part for a certificate.
        /// </summary>
        public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                // Works on a fresh copy of the settings file. Only the web service that was found
                // is changed, and the whole model is written back below.
                var settingsModel = ReadSettings();
                var webService = FindWebService(settingsModel.WebServices, settingsModel.Applications, resourceName, applicationName)
                    ?? throw new Exception($"Could not find a Web Service named '{resourceName}' in the application '{applicationName}'.");

                if (Strings.Compare(categoryName, WebServicesCategoryName.WEBSERVICE, true))
                {
                    // JSON that deserializes to null makes the next line throw, which ends in the
                    // 500 response below.
                    var thresholds = JsonConvert.DeserializeObject<WebServiceThresholds>(data);
                    webService.Description = thresholds.Description;
                    webService.PollingInterval = thresholds.PollingInterval;
                    webService.Request.Timeout = thresholds.RequestTimeout;
                    webService.Request.AllowRetries = thresholds.AllowRetries;
                    webService.Request.RetryCount = thresholds.NumberOfRetries;
                    webService.Response.WarningTimeEnabled = thresholds.WarningTimeEnabled;
                    webService.Response.WarningSamplesCount = thresholds.WarningSamplesCount;
                    webService.Response.WarningTime = thresholds.WarningTime;
                    webService.Response.ErrorTimeEnabled = thresholds.ErrorTimeEnabled;
                    webService.Response.ErrorSamplesCount = thresholds.ErrorSamplesCount;
                    webService.Response.ErrorTime = thresholds.ErrorTime;
                    // A Web Service save also sets the certificate fields, so the Web Service form
                    // must carry them too or they are saved as their deserialized defaults.
                    SaveCertificateThresholds(webService, thresholds.WarningLimit, thresholds.ErrorLimit, thresholds.HttpsForce, thresholds.HttpsAllowInvalid);
                }
                else if (Strings.Compare(categoryName, WebServicesCategoryName.CERTIFICATE, true))
                {
                    var thresholds = JsonConvert.DeserializeObject<EditCertificate>(data);
                    SaveCertificateThresholds(webService, thresholds.WarningLimit, thresholds.ErrorLimit, thresholds.HttpsForce, thresholds.HttpsAllowInvalid);
                }
                else
                {
                    // Returns before anything is written, so an unknown category leaves the file
                    // and the running agent untouched.
                    return Response_BadRequest("400", "Bad Category", $"The Category '{categoryName}' does not match any of the Categories implementing the Save action");
                }

                // Writes the file and reloads the source manager, so the new thresholds reach the
                // running work items.
                SaveConfigToFile(settingsModel);

                // Answers without an ETag, unlike the read endpoints.
                return Response_Ok(CreateCollection_SingleOk(new ExecutedActionMessage { StatusOk = true }));
            }
            catch (Exception err)
            {
                LogError($"Failed to save the thresholds of '{resourceName}'", err);
                return Response_InternalServerError("500", "Exception", $"Failed to save the thresholds of '{resourceName}'.\r\n{err.Message}");
            }
        }

        /// <summary>
        /// Sets the four certificate settings on Request. Request is never null here, because every
        /// model is read through RefreshToLatestVersion.
        /// </summary>
        private static void SaveCertificateThresholds(WebService webService, int warningDays, int errorDays, bool httpsForce, bool httpsAllowInvalid)
        {
            webService.Request.HttpsCertificateWarningDays = warningDays;
            webService.Request.HttpsCertificateErrorDays = errorDays;
            webService.Request.HttpsForce = httpsForce;
            webService.Request.HttpsAllowInvalid = httpsAllowInvalid;
        }

        /// <summary>
        /// Calls the web service now and shows the certificate chain it presents, leaf first, with
        /// the expiry of the leaf rated by the certificate thresholds.
        /// </summary>
        public ApiCollection CertificateInformation(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated()) { return Response_Unauthorized(); }
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var settingsModel = ReadSettings();
                var webService = FindWebService(settingsModel.WebServices, settingsModel.Applications, resourceName, applicationName)
                    ?? throw new Exception($"Could not find a Web Service named '{resourceName}' in the application '{applicationName}'.");

                // Turns on certificate evaluation only on this freshly read copy. The copy is
                // never written back, so the saved setting does not change.
                webService.Request.HttpsEvaluateCertificate = true;
                var serverData = new WebRequester(ref _settings).SendRequest(webService, 0);
                var certificates = serverData.Certificates ?? new List<ServerDataCertificate>();

                CertificateAlert alert = null;
                // The first certificate is taken as the leaf. An empty list leaves the alert null,
                // and Message then explains why.
                var leaf = certificates.FirstOrDefault();
                if (leaf != null)
                {
                    alert = new CertificateAlert { ExpireStatus = ResourceStatusCode.OK };
                    var now = DateTime.Now;
                    if (leaf.NotAfter < now)
                    {
                        // Whole minutes are shown: an expiry 90.7 minutes ago reads as 90 minutes.
                        alert.Expire += "This certificate expired " + TimeSpans.ToReadableString(TimeSpan.FromMinutes(Math.Floor((now - leaf.NotAfter).TotalMinutes))) + " ago.";
                        alert.ExpireStatus = ResourceStatusCode.Error;
                    }
                    else
                    {
                        var left = leaf.NotAfter - now;
                        alert.Expire += "The certificate expires in " + TimeSpans.ToReadableString(TimeSpan.FromMinutes(Math.Floor(left.TotalMinutes)));
                        // Days left keep their fraction, and the error limit is checked first.
                        // With error 7 and warning 30: 3 days gives Error, 10.5 days gives
                        // Warning, and 40 days stays OK.
                        if (left.TotalDays < webService.Request.HttpsCertificateErrorDays)
                            alert.ExpireStatus = ResourceStatusCode.Error;
                        else if (left.TotalDays < webService.Request.HttpsCertificateWarningDays)
                            alert.ExpireStatus = ResourceStatusCode.Warning;
                    }

                    // Validation errors on the leaf force Error whatever the expiry. They are
                    // listed comma-separated in LogText.
                    if (leaf.Errors != null && leaf.Errors.Count > 0)
                    {
                        alert.ExpireStatus = ResourceStatusCode.Error;
                        alert.LogText = string.Join(", ", leaf.Errors);
                    }

                    alert.SetIcon();
                }

                // With no leaf, Message says whether the address is not HTTPS or what exception
                // the request reported. A GeneratedURI that Uri cannot parse throws into the
                // catch.
                var data = new
                {
                    Name = webService.Name,
                    ApplicationName = applicationName,
                    CategoryName = categoryName,
                    Uri = webService.GeneratedURI,
                    CertificateAlert = alert,
                    Message = leaf != null ? string.Empty : new Uri(webService.GeneratedURI).Scheme != Uri.UriSchemeHttps ? "The address is not HTTPS" : "No certificate was presented: " + serverData.Exception?.Message,
                    Certificates = certificates,
                    WarningDays = webService.Request.HttpsCertificateWarningDays,
                    ErrorDays = webService.Request.HttpsCertificateErrorDays
                };

                return Response_Ok(new Collection { Items = new List<Item> { new Item { Data = data } }, Template = GetTemplate("CertificateInformation") });
            }
            catch (Exception err)
            {
                LogError($"Failed to show the certificate of '{resourceName}'", err);
                return Response_InternalServerError("500", "Exception", $"Failed to show the certificate of '{resourceName}'.\r\n{err.Message}");
            }
        }

        #endregion

        #region Configuration

        public override ApiCollection Configuration()
        {
            try
            {
                // The authentication check sits inside the try, so a failure there is logged and
                // answered with a 500.
                if (!IsAuthenticated()) { return Response_Unauthorized(); }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(GetCollectionConfiguration()));
            }
            catch (Exception err)
            {
                LogError("There is a problem to fetch the Configuration", err);
                return Response_InternalServerError("500", "Error", "There is a problem to fetch the Configuration. Error: " + err.Message);
            }
        }

        public override ApiCollection SaveConfiguration(string configuration)
        {
            try
            {
                if (!IsAuthenticated()) { return Response_Unauthorized(); }

                // RefreshToLatestVersion returns the instance it is given, so casting the result
                // back to RemoteConfigurationSettingsModel holds. An invalid model returns 400
                // with its errors, and nothing is written.
                var settingsModel = (RemoteConfigurationSettingsModel)Core.RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(configuration));
                if (!settingsModel.IsValidConfiguration(out var errors))
                {
                    return Response_BadRequest("400", "Invalid configuration", "The configuration was not saved", errors);
                }

                SaveConfigToFile(settingsModel);

                // Rebuilds the answer from the file just written, so the caller sees the stored
                // configuration.
                return Response_Ok(CreateCollection_SingleOk(GetCollectionConfiguration()));
            }
            catch (Exception err)
            {
                LogError("There is a problem to save the configuration", err);
                return Response_InternalServerError("500", "Error while saving settings", err.Message);
            }
        }

        /// <summary>
        /// Reads the file through the refresh, then serializes it unindented with the Encrypt
        /// converter setting and pairs it with the schema.
        /// </summary>
        private RemoteConfiguration GetCollectionConfiguration()
        {
            var settingsModel = Core.RefreshToLatestVersion(ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>());

            return new RemoteConfiguration
            {
                Settings = SettingsToJson(settingsModel, Formatting.None, ProtectedStringConverterSettings.Encrypt),
                Schema = RemoteConfigJsonHelper.GetSchema()
            };
        }

        /// <summary>
        /// Both import and export hand the concrete settings model type to the generic base
        /// implementation.
        /// </summary>
        public override ApiCollection ExportConfiguration()
        {
            return ExportConfiguration<RemoteConfigurationSettingsModel>();
        }

        public override ApiCollection ImportConfiguration(string settings)
        {
            return ImportConfiguration<RemoteConfigurationSettingsModel>(settings);
        }

        /// <summary>
        /// Writes the model and hands it to the running agent: the source manager then starts,
        /// stops or re-times the work items of the web services that changed.
        /// </summary>
        private void SaveConfigToFile(SettingsModel settingsModel)
        {
            // Updates the shared settings, then writes the file, then reloads. The reload
            // therefore sees the new applications and web services in memory.
            var settings = (ExtendedServiceSettings)_settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);
            WriteToSettingsFileJson(settingsModel);
            _sourceManager.Reload();
        }

        /// <summary>
        /// Copies only debug output, environment, applications and web services. Any other field of
        /// the shared settings keeps its value.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref ExtendedServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            settings.Applications = settingsModel.Applications;
            settings.WebServices = settingsModel.WebServices;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Every read passes through the refresh, so callers never meet null lists or null Request
        /// and Response sections.
        /// </summary>
        private static SettingsModel ReadSettings()
        {
            return Core.RefreshToLatestVersion(ReadFromSettingsFileJson<SettingsModel>());
        }

        /// <summary>
        /// Web services are unique by name and application; one with no application (null or 0)
        /// is found by an application name that matches no application.
        /// </summary>
        private static WebService FindWebService(IEnumerable<WebService> webServices, List<Application> applications, string resourceName, string applicationName)
        {
            // An application name maps to its ApplicationId, or to 0 when none matches. For
            // example, "Shop" with ApplicationId 4 finds only web services whose ApplicationId is
            // 4. The first web service matching both name and id wins.
            var applicationId = (applications ?? new List<Application>()).FirstOrDefault(a => Strings.Compare(a.Name, applicationName, true))?.ApplicationId ?? 0;

            return webServices.FirstOrDefault(w => Strings.Compare(w.Name, resourceName, true) && w.ApplicationId.GetValueOrDefault() == applicationId);
        }

        /// <summary>
        /// The names must match the handlers' parameter names, because these fields describe how
        /// the client calls them.
        /// </summary>
        private static List<Field> ResourceFields()
        {
            return new List<Field>
            {
                new Field { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" },
                new Field { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" },
                new Field { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" }
            };
        }

        private static Template GetTemplate(string name)
        {
            // Templates are embedded HTML resources in this assembly. For example,
            // "WebServiceEdit" loads
            // "Gallerel.MonitoringAgent.WebServices.Templates.WebServiceEdit.html".
            return EmbeddedResources.GetTemplate("Gallerel.MonitoringAgent.WebServices.Templates." + name + ".html", Assembly.GetAssembly(typeof(ServiceApi)));
        }

        #endregion
    }
}
