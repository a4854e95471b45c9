/*
 * Handles a function app's functions. Each route first calls ActionArguments to resolve the
 * subscription, resource group and site (the function app), and returns its response unchanged
 * when it gives one. It then builds a WebSitesManager for that call and runs an action, renders a
 * view or saves settings. Execution history and run logs are queried from the Application Insights
 * component whose instrumentation key the function app's settings hold, and Rows turns each query
 * result into one dictionary per row. Saved thresholds and clear times live in the subscription's
 * SpecificFunctions list, which GetFunctionHistory reads back to pick the lookback and to shorten
 * the failed-only window after a clear.
 */
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Functions;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The routes of a function app's functions: enable, disable, their executions (through the
    /// Application Insights the function app reports to), keys, a test run, failed executions and
    /// their clearing, and the function's thresholds.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// Page size of the execution history. All rows are fetched first and one page is cut out
        /// in memory, so page 3 shows rows 51 to 75.
        /// </summary>
        private const int FunctionRowsPerPage = 25;

        /// <summary>
        /// The lambda returns the manager's bool, and FunctionAction turns false into an "Error"
        /// answer instead of raising an exception.
        /// </summary>
        public ApiCollection Enable(string resourceName, string categoryName, string applicationName) =>
            FunctionAction(resourceName, categoryName, applicationName, "enable", (manager, site, name) => manager.EnableFunction(site, name));

        public ApiCollection Disable(string resourceName, string categoryName, string applicationName) =>
            FunctionAction(resourceName, categoryName, applicationName, "disable", (manager, site, name) => manager.DisableFunction(site, name));

        /// <summary>
        /// Renews a function key, with the value given or (none given) one Azure makes.
        /// </summary>
        public ApiCollection RenewFunctionKey(string resourceName, string categoryName, string applicationName, string KeyName, string keyValue) =>
            string.IsNullOrWhiteSpace(KeyName)
                ? Response_BadRequest("-1", "Argument for 'KeyName' is missing.", "The name of the key must be provided.")
                : FunctionAction(resourceName, categoryName, applicationName, $"renew the key '{KeyName}' of", (manager, site, name) => manager.CreateOrUpdateFunctionKey(site, name, KeyName, keyValue) != null);

        /// <summary>
        /// Deletes the function key the data names ({"keyName": ...} or the name itself).
        /// </summary>
        public ApiCollection DeleteFunctionKey(string resourceName, string categoryName, string applicationName, string data)
        {
            // The key name is checked before the function is resolved, so a missing name gets a
            // 400 without any Azure call.
            var keyName = DataField(data, "keyName");
            return string.IsNullOrWhiteSpace(keyName)
                ? Response_BadRequest("-1", "Argument for 'keyName' is missing.", "The name of the key must be provided.")
                : FunctionAction(resourceName, categoryName, applicationName, $"delete the key '{keyName}' of", (manager, site, name) => manager.DeleteFunctionKey(site, name, keyName));
        }

        /// <summary>
        /// The verb goes into every message. With "delete the key 'k' of" the success text reads
        /// "Azure was asked to delete the key 'k' of the function 'f' of 's'". A false result gives
        /// Executed with its flag false, and an exception goes to Failed.
        /// </summary>
        private ApiCollection FunctionAction(string resourceName, string categoryName, string applicationName, string verb, Func<WebSitesManager, string, string, bool> action)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                return action(manager, site, resourceName)
                    ? Executed("Success", $"Azure was asked to {verb} the function '{resourceName}' of '{site}'")
                    : Executed("Error", $"Unknown error, please check Azure Portal for more information. Could not {verb} the function '{resourceName}' of '{site}'", false);
            }
            catch (Exception ex)
            {
                return Failed($"{verb} the function '{resourceName}' of '{site}'", ex);
            }
        }

        /// <summary>
        /// No minutes are passed, so the lookback comes from the settings, and failedOnly is true
        /// whatever the category is.
        /// </summary>
        public ApiCollection ListFailedFunctions(string resourceName, string categoryName, string applicationName, int page) =>
            FunctionHistory(resourceName, categoryName, applicationName, page, null, true);

        /// <summary>
        /// The function's executions over the lookback the data names ({"lookbackTimeSpan": minutes}).
        /// </summary>
        public ApiCollection FunctionHistoryOnSync(string resourceName, string categoryName, string applicationName, string data) =>
            FunctionHistory(resourceName, categoryName, applicationName, 1, int.TryParse(DataField(data, "lookbackTimeSpan"), out var minutes) ? minutes : (int?)null, null);

        /// <summary>
        /// The executions, only the failed ones when asked for or (not asked) for a failed execution's category.
        /// </summary>
        private ApiCollection FunctionHistory(string resourceName, string categoryName, string applicationName, int page, int? minutes, bool? failedOnly)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                // When failedOnly is null (only FunctionHistoryOnSync passes null), the category
                // decides: "Function - Failed Execution" shows only the failed executions.
                return View(GetFunctionHistory(subscription, resourceGroup, site, resourceName, page, minutes, failedOnly ?? categoryName == "Function - Failed Execution"), "FunctionHistory");
            }
            catch (Exception ex)
            {
                return Failed($"present the executions of the function '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// One page of the function's executions in its lookback (the function's own or the
        /// subscription's, or since its failed executions were cleared), newest first.
        /// </summary>
        private FunctionHistoryViewModel GetFunctionHistory(SubscriptionSettings subscription, string resourceGroup, string site, string name, int page, int? minutes = null, bool failedOnly = false)
        {
            var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
            var specific = GetSpecificFunction(subscription, resourceGroup, site, name);
            // The function's own lookback is used only when a specific setting exists and doesn't
            // use global thresholds. Otherwise the subscription's Functions lookback is used.
            var lookback = specific != null && !specific.UseGlobalThresholds ? specific.LookbackTimeSpan : subscription.Functions.LookbackTimeSpan;
            // Minutes from the request override the settings, and the cast to int drops any
            // fraction of the configured lookback.
            var since = (int)(minutes ?? (int)lookback);

            // After a clear, the failed-only window shrinks to the whole minutes since the clear,
            // rounded up and at least 1. With a 1440-minute lookback and a clear 90.5 minutes ago,
            // since becomes 91. With a clear two days ago, 2880 is larger and 1440 stays.
            if (failedOnly && specific?.ClearDateTimeUTC != null)
                since = Math.Min(since, Math.Max(1, (int)Math.Ceiling((DateTime.UtcNow - specific.ClearDateTimeUTC.Value).TotalMinutes)));

            // success false asks for failures only, and null asks for every execution.
            // GetApplicationInsightsAppId throws when no component matches, which ends in Failed.
            var result = manager.GetFunctionExecutionHistory(GetApplicationInsightsAppId(subscription, manager, site), site, name, minutes: since, success: failedOnly ? false : (bool?)null);
            // Timestamps are parsed as UTC with the invariant culture. Status is true only when
            // the success text equals "True", ignoring case. An unparsable resultCode becomes 0.
            var rows = Rows(result).Select(r => new FunctionHistoryRowViewModel
            {
                DateTime = DateTime.Parse(r["timestamp"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                Status = Strings.Compare(r["success"], "True", true),
                StatusCode = int.TryParse(r["resultCode"], out var code) ? code : 0,
                Duration = r["duration"],
                OperationId = r["operation_Id"],
                InvocationId = r["invocationId"],
                FullPath = r["id"]
            }).ToList();

            // A page below 1 counts as 1. Pagination gets the full row count, so with 60 rows page
            // 2 shows rows 26 to 50 of 3 pages. SelectedLookBackTimeSpanValue shows the possibly
            // shortened window, not the configured one.
            var view = new FunctionHistoryViewModel
            {
                Name = name,
                SiteName = site,
                Title = $"{site}/{name}",
                CategoryName = failedOnly ? "Function - Failed Execution" : "Function",
                IsFailedCategory = failedOnly,
                SubscriptionName = subscription.DisplayName,
                ResourceGroupName = resourceGroup,
                SelectedLookBackTimeSpanValue = since,
                LookBackIntervals = Helpers.ActionHelper.GetLookbackIntervals(lookback),
                ClearDateTimeUTC = specific?.ClearDateTimeUTC,
                ClearDateTimeUTCFormatted = specific?.ClearDateTime,
                Rows = rows.Skip((Math.Max(page, 1) - 1) * FunctionRowsPerPage).Take(FunctionRowsPerPage).ToList(),
                Pagination = new PaginationViewModel(rows.Count, Math.Max(page, 1), FunctionRowsPerPage)
            };
            view.Pagination.GeneratePages();
            return view;
        }

        /// <summary>
        /// The trace and exception lines of one execution.
        /// </summary>
        public ApiCollection GetFunctionRunLog(string resourceName, string categoryName, string applicationName, string operationId, string invocationId, int page)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                // Each log line keeps only timestamp, message and logLevel, read by column name
                // from the query's first table.
                var lines = Rows(manager.GetFunctionRunLog(GetApplicationInsightsAppId(subscription, manager, site), operationId, invocationId))
                    .Select(r => new { Time = r["timestamp"], Message = r["message"], Level = r["logLevel"] }).ToList();

                return View(new { Name = resourceName, SiteName = site, OperationId = operationId, InvocationId = invocationId, Lines = lines }, "FunctionRunLog");
            }
            catch (Exception ex)
            {
                return Failed($"present the log of the execution '{invocationId}' of the function '{resourceName}'", ex);
            }
        }

        public ApiCollection ManageFunctionKeys(string resourceName, string categoryName, string applicationName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                // A null key list becomes an empty dictionary, so the view gets an empty list.
                // Keys are sorted by name, and the shared counter numbers them from 1 in that
                // order, because ToList enumerates once. IsDefault marks the key named "default".
                var keys = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup).GetFunctionKeys(site, resourceName) ?? new Dictionary<string, string>();
                var index = 0;

                return View(new
                {
                    Name = resourceName,
                    SiteName = site,
                    Keys = keys.OrderBy(k => k.Key).Select(k => new IndexedFunctionKey { Index = ++index, Name = k.Key, Value = k.Value, FunctionName = resourceName, FunctionAppName = site, IsDefault = k.Key == "default" }).ToList()
                }, "FunctionKeys");
            }
            catch (Exception ex)
            {
                return Failed($"present the keys of the function '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// The test form of an HTTP-triggered function: its address, methods and test data.
        /// </summary>
        public ApiCollection TestFunction(string resourceName, string categoryName, string applicationName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                var function = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup).GetFunction(site, resourceName);
                // The first binding whose type is httpTrigger, compared without case, is taken.
                // With no such binding, or any null along the chain, IsHttpTriggered is false and
                // Methods is empty.
                var trigger = function.Properties?.Config?.Bindings?.FirstOrDefault(b => Strings.Compare(b.Type, "httpTrigger", true));

                return View(new
                {
                    Name = resourceName,
                    SiteName = site,
                    InvokeUrl = function.Properties?.InvokeUrlTemplate,
                    AuthLevel = trigger?.AuthLevel,
                    Methods = trigger?.Methods ?? new List<string>(),
                    function.Properties?.TestData,
                    IsHttpTriggered = trigger != null
                }, "TestFunction");
            }
            catch (Exception ex)
            {
                return Failed($"present the test of the function '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Calls the function's address with the data's method, headers, body and function key
        /// (a RunFunctionObject) and shows what it answered.
        /// </summary>
        public ApiCollection TestFunction_Invoke(string resourceName, string categoryName, string applicationName, string data)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                // Empty data becomes "{}", so run is an object with default values. Malformed JSON
                // throws here, and the general catch reports it through Failed, not as a 400.
                var run = JsonConvert.DeserializeObject<RunFunctionObject>(string.IsNullOrWhiteSpace(data) ? "{}" : data);
                var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                var address = manager.GetFunction(site, resourceName).Properties?.InvokeUrlTemplate;

                // Without an invoke URL, a 400 is returned before any call is made.
                if (string.IsNullOrWhiteSpace(address))
                    return Response_BadRequest("1", "Input data incorrect", $"The function '{resourceName}' of '{site}' has no address to call");

                // The method defaults to POST and is matched case-insensitively against
                // ApiRequestMethod names. A name that doesn't match returns a 400.
                if (!Enum.TryParse(string.IsNullOrWhiteSpace(run.HttpMethod) ? "POST" : run.HttpMethod, true, out ApiRequestMethod method))
                    return Response_BadRequest("1", "Input data incorrect", $"'{run.HttpMethod}' is no HTTP method");

                // Headers without a name are dropped. Two headers with the same name make
                // ToDictionary throw, and that goes to Failed. A function key, when given, is set
                // last, so it replaces a header named exactly x-functions-key.
                var headers = (run.Headers ?? new List<RequestHeader>()).Where(h => !string.IsNullOrWhiteSpace(h.Name)).ToDictionary(h => h.Name, h => h.Value);
                if (!string.IsNullOrWhiteSpace(run.FunctionKey))
                    headers["x-functions-key"] = run.FunctionKey;

                var answer = manager.InvokeFunction(site, resourceName, address, run.Body, method, headers, null);
                // The answer's status code is shown as its number, next to the method actually
                // used.
                return View(new { Name = resourceName, SiteName = site, Address = address, Method = method.ToString(), StatusCode = (int)answer.StatusCode, answer.Body }, "TestFunctionResult");
            }
            catch (Exception ex)
            {
                return Failed($"call the function '{resourceName}' of '{site}'", ex);
            }
        }

        /// <summary>
        /// Failed executions before now no longer count for the function.
        /// </summary>
        public ApiCollection ClearAllFailedFunctions(string resourceName, string categoryName, string applicationName, string data) =>
            SaveSpecificFunction(resourceName, categoryName, applicationName, null, clear: true);

        /// <summary>
        /// Saves the function's own thresholds (a SpecificFunctionSetting).
        /// </summary>
        public ApiCollection SaveSpecificFunction(string resourceName, string categoryName, string applicationName, string data) =>
            SaveSpecificFunction(resourceName, categoryName, applicationName, data, clear: false);

        /// <summary>
        /// Clearing and saving share this path. clear only stamps the clear time, while a save
        /// merges the data's thresholds.
        /// </summary>
        private ApiCollection SaveSpecificFunction(string resourceName, string categoryName, string applicationName, string data, bool clear)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                var now = DateTime.UtcNow;
                // For a save, empty data deserializes to a default-valued setting, whose
                // serialized properties are then written onto the stored one.
                SpecificFunctionSetting given = clear ? null : JsonConvert.DeserializeObject<SpecificFunctionSetting>(string.IsNullOrWhiteSpace(data) ? "{}" : data);

                // The lookup runs again on the settings object the callback receives. A function
                // with no entry there gets a new one appended.
                SaveSubscription(subscription, saved =>
                {
                    var specific = GetSpecificFunction(saved, resourceGroup, site, resourceName);
                    if (specific == null)
                        saved.Functions.SpecificFunctions.Add(specific = new SpecificFunctionSetting());

                    // The clear time is taken before PopulateObject, so a ClearDateTimeUTC in the
                    // data can't replace it. A save keeps the stored time, and a clear sets it to
                    // now.
                    var clearTime = clear ? now : specific.ClearDateTimeUTC;
                    if (given != null)
                        JsonConvert.PopulateObject(JsonConvert.SerializeObject(given), specific);

                    // The identity fields are written after the merge, so the data can't point the
                    // entry at another function, and a new entry gets its identity.
                    specific.Name = resourceName;
                    specific.WebSite = site;
                    specific.ResourceGroupName = resourceGroup;
                    specific.ClearDateTimeUTC = clearTime;
                });

                // The clear message shows the same instant stored as ClearDateTimeUTC, in local
                // time and formatted with the configured culture.
                return clear
                    ? Executed("Clearing failed executions", $"The function '{resourceName}' no longer counts failed executions before {DateTimes.ToFormattedDateTime(now.ToLocalTime(), _settings.CultureInfo)}")
                    : Executed("Success", $"The thresholds of the function '{resourceName}' were saved");
            }
            catch (Exception ex)
            {
                return Failed($"save the function '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Name, site and resource group must all match, ignoring case. If several entries match,
        /// the first in the list wins.
        /// </summary>
        private static SpecificFunctionSetting GetSpecificFunction(SubscriptionSettings subscription, string resourceGroup, string site, string name) =>
            subscription.Functions.SpecificFunctions.FirstOrDefault(f =>
                Strings.Compare(f.Name, name, true) && Strings.Compare(f.WebSite, site, true) && Strings.Compare(f.ResourceGroupName, resourceGroup, true));

        /// <summary>
        /// The Application Insights the function app reports to: the component whose
        /// instrumentation key its application settings name.
        /// </summary>
        private static string GetApplicationInsightsAppId(SubscriptionSettings subscription, WebSitesManager manager, string site)
        {
            // The instrumentation key comes from the function app's settings. When it is null or
            // empty, no components are fetched and the method throws.
            var instrumentationKey = manager.GetConfig(site)?.APPINSIGHTS_INSTRUMENTATIONKEY;
            var component = string.IsNullOrEmpty(instrumentationKey) ? null
                : new ApplicationInsightsManager(subscription.AzureAPIConnection, subscription.SubscriptionId).GetComponents()
                    .FirstOrDefault(c => Strings.Compare(c.Properties?.InstrumentationKey, instrumentationKey, true));

            // The thrown Exception reaches the callers' catch blocks, which report it through
            // Failed.
            return component?.Properties?.AppId ?? throw new Exception($"The function app '{site}' reports to no Application Insights of the subscription");
        }

        /// <summary>
        /// The rows of a query's first table, each by column name.
        /// </summary>
        private static List<Dictionary<string, string>> Rows(PrimaryResult result)
        {
            // Only the first table is read. A null result, table list or row list gives an empty
            // list.
            var table = result?.Tables?.FirstOrDefault();
            if (table?.Rows == null)
                return new List<Dictionary<string, string>>();

            // Each value is keyed by its column's name. A row shorter than the columns gives null
            // for the missing values, so a one-value row against two columns leaves the second
            // null. Duplicate column names keep the first value.
            return table.Rows.Select(row => table.Columns.Select((column, i) => new { column.Name, Value = i < row.Count ? row[i] : null })
                .GroupBy(c => c.Name).ToDictionary(c => c.Key, c => c.First().Value)).ToList();
        }
    }
}
