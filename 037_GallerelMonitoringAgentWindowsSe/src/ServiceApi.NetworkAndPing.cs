/*
 * Builds the API responses for a monitored Windows server's network, ping and PowerShell
 * resources, and summarises memory samples into display text. The read handlers resolve a group
 * configuration and a server from the application name, shape an anonymous object and pass it to a
 * response helper with a template name. The save handlers load the settings model, copy threshold
 * fields from a JSON body onto it, persist it, and then refresh or reload. Most handlers catch
 * exceptions and return CreateSafeErrorResponse instead of throwing. The two PowerShell execute
 * endpoints share one private method that picks the first or last user action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.ServiceModel.Activation;

using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer;

#pragma warning disable CA1506 // Avoid excessive class coupling
public partial class ServiceApi : MonitoringAgentServiceApiBase, IActionsWindowsServer, IActionsWindowsServices, IActionsWindowsScheduledTasks, IActionsEventLog, IActionsNetwork, IActionsPowerShell, IActionsCpu, IActionsMemory, IActionsDisk, IActionsPing, IActionsCertificate, IActionsIis, IActionsDiagnostics
#pragma warning restore CA1506 // Avoid excessive class coupling
{
    /// <summary>
    /// Turns a history of statistics into formatted free-memory figures (mean, min, max, as sizes
    /// and as percentages) plus the sample count and time span. It returns null when the history is
    /// null or holds no usable MemoryUsageStatistic, so callers must treat null as "nothing to
    /// show".
    /// </summary>
    private static object BuildMemoryMetrics(IEnumerable<IStatistic> history)
    {
        if (history == null)
        {
            return null;
        }

        // Filter valid samples, newest first.
        var samples = history
            .OfType<MemoryUsageStatistic>()
            .Where(s => s.FreeMemory >= 0d)
            .OrderByDescending(s => s.LogDateTime)
            .ToList();

        // Every sample may be filtered out, for example when all are of another statistic type or
        // have negative free memory. Returning null here also keeps Average, Min and Max from
        // throwing on an empty list.
        if (samples.Count == 0)
        {
            return null;
        }

        // These three aggregates run over all kept samples, including those whose TotalMemory is
        // zero or negative. Those samples are left out of the percentage figures below.
        var meanFreeMb = samples.Average(s => s.FreeMemory);
        var minFreeMb = samples.Min(s => s.FreeMemory);
        var maxFreeMb = samples.Max(s => s.FreeMemory);

        // Only samples with a positive total take part, so the division never divides by zero. For
        // example, Free 2048 and Total 8192 give 25, and a sample with Total 0 is skipped.
        var freeMemPercentValues = samples
            .Where(s => s.TotalMemory > 0d)
            .Select(s => s.FreeMemory / s.TotalMemory * 100d)
            .Where(p => !double.IsNaN(p))
            .ToList();

        // NaN stands for "no percentage could be computed", and FormatPercent turns it into "N/A"
        // rather than a number.
        var freeMemPercentMean = freeMemPercentValues.Count > 0 ? freeMemPercentValues.Average() : double.NaN;
        var freeMemPercentMin = freeMemPercentValues.Count > 0 ? freeMemPercentValues.Min() : double.NaN;
        var freeMemPercentMax = freeMemPercentValues.Count > 0 ? freeMemPercentValues.Max() : double.NaN;

        // The list is sorted newest first, so index 0 is the latest sample and the last index is
        // the earliest. That makes the window zero or positive.
        var newest = samples[0];
        var oldest = samples[samples.Count - 1];
        // For example, samples logged at 10:00, 10:05 and 10:10 give a window of 10 minutes.
        var window = newest.LogDateTime - oldest.LogDateTime;

        // Each free-memory value is multiplied by 1024 before Doubles.ConvertByteSizeToString
        // formats it with one decimal.
        var meanFreeText = Doubles.ConvertByteSizeToString(meanFreeMb * 1024d, 1);
        var minFreeText = Doubles.ConvertByteSizeToString(minFreeMb * 1024d, 1);
        var maxFreeText = Doubles.ConvertByteSizeToString(maxFreeMb * 1024d, 1);
        var meanPercentText = FormatPercent(freeMemPercentMean);
        var minPercentText = FormatPercent(freeMemPercentMin);
        var maxPercentText = FormatPercent(freeMemPercentMax);

        var sampleCount = samples.Count;
        // A single sample, or samples that all share one timestamp, give no window to report, even
        // though sampleWindowText is still computed.
        var hasSampleWindow = samples.Count > 1 && window > TimeSpan.Zero;
        var sampleWindowText = FormatSampleWindow(window, samples.Count);
        // Timestamps are shown in local time. They use SampleTimestampFormat with the invariant
        // culture, so the pattern does not vary with the server's locale.
        var sampleFrom = newest.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat,
            System.Globalization.CultureInfo.InvariantCulture);
        var sampleTo = oldest.LogDateTime.ToLocalTime().ToString(SampleTimestampFormat,
            System.Globalization.CultureInfo.InvariantCulture);

        // The property names of this anonymous object are the keys the consumer reads, so renaming
        // any of them changes the response shape.
        return new
        {
            meanFree = meanFreeText,
            minFree = minFreeText,
            maxFree = maxFreeText,
            meanFreePercent = meanPercentText,
            minFreePercent = minPercentText,
            maxFreePercent = maxPercentText,
            sampleCount,
            hasSampleWindow,
            sampleWindow = sampleWindowText,
            sampleFrom,
            sampleTo
        };
    }

    /// <summary>
    /// Rounds to two decimals and appends " %". For example, 33.33333 becomes "33.33 %", and NaN
    /// becomes "N/A". The interpolation uses the current culture, so the decimal separator can
    /// differ between machines.
    /// </summary>
    private static string FormatPercent(double value)
    {
        if (double.IsNaN(value))
        {
            return "N/A";
        }

        return $"{Math.Round(value, 2)} %";
    }

    /// <summary>
    /// Builds the data for the network threshold edit form from the group's NetworkUsageLimit.
    /// Unlike the public handlers, it does not pass its arguments through StandardUrlEncoded before
    /// the lookup.
    /// </summary>
    internal ApiCollection Network_EditThreshold(string resourceName, string categoryName, string applicationName, Collection collection)
    {
        try
        {
            var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

            // A null group means the application name matched no configured group, and the method
            // then returns the mismatch error below.
            if (group != null)
            {
                var networkLimit = group.NetworkUsageLimit;
                var evaluationType = networkLimit.EvaluationType;

                // The showFixedLimitText and showPercentLimitText fields hold either an empty
                // string or "hide". A Fixed evaluation type leaves only the fixed-limit text
                // shown, Percent leaves only the percent text shown, and any other type hides
                // both. evaluationTypeInt carries the enum as its integer value.
                return CreateThresholdEditResponse(new
                {
                    name = resourceName,
                    applicationref = applicationName,
                    category = categoryName,
                    server = windowsServer.HostName ?? windowsServer.Name,
                    host = windowsServer.Address,
                    description = windowsServer.Description,
                    application = group.Name,
                    applicationDescription = group.Description,
                    hasMultipleServers = group.Servers.Count > 1,
                    thresholds = new
                    {
                        duration = networkLimit.Duration,
                        evaluationTypes = GetEvaluationTypes(evaluationType),
                        evaluationTypeInt = (int)evaluationType,
                        showFixedLimitText = evaluationType == FreeEvaluationType.Fixed ? string.Empty : "hide",
                        showPercentLimitText = evaluationType == FreeEvaluationType.Percent ? string.Empty : "hide",
                        warningLimit = networkLimit.WarningLimit,
                        errorLimit = networkLimit.ErrorLimit,
                        warningQuota = networkLimit.WarningQuota,
                        errorQuota = networkLimit.ErrorQuota,
                        description = networkLimit.Description
                    }
                }, "Network_Edit");
            }

            return CreateSafeErrorResponse("The Application: '" + applicationName + "' does not match with any one of the Applications in the current configuration.", null, resourceName);
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot provide details for network resource: '" + resourceName + "'.", ex, resourceName);
        }
    }

    /// <summary>
    /// The DetailsAction method retrieves the network details based on the provided resource name, category name, and application name.
    /// It returns an ApiCollection object containing the retrieved network details.
    /// </summary>
    /// <param name="resourceName">The name of the network resource.</param>
    /// <param name="categoryName">The category of the network resource.</param>
    /// <param name="applicationName">The name of the server where the network resource is hosted.</param>
    /// <returns>The network details as an ApiCollection object.</returns>
    public ApiCollection Network_Details(string resourceName, string categoryName, string applicationName)
    {
        try
        {
            // The three arguments are passed by ref, so the lookups below use whatever values
            // StandardUrlEncoded leaves in them.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);
            // Helpers.NetworkHelper.NetworkDetails builds the detail items from the resolved group
            // and server, and this handler only wraps them with the "Network_Details" template.
            var items = Helpers.NetworkHelper.NetworkDetails(resourceName, group, windowsServer);

            return CreateDetailsResponse(items, "Network_Details");
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot get details for network '" + resourceName + "' on server: '" + applicationName + "'.", ex, resourceName);
        }
    }

    /// <summary>
    /// Method to save the thresholds of network usage
    /// </summary>
    /// <param name="resourceName">The name of the Resource to update</param>
    /// <param name="categoryName">The category of the resource</param>
    /// <param name="applicationName">The name of the Application (computer) in question</param>
    /// <param name="data">JSON formmatted string holding the properties to set</param>
    /// <returns>If success - save the new settings and reload the configuration. Otherwise - an error response.</returns>
    public ApiCollection SaveNetworkThresholds(string resourceName, string categoryName, string applicationName, string data)
    {
        // The message is filled in inside the try block but returned after it. An exception
        // therefore never reaches this return and gets an error response instead.
        var message = new ExecutedActionMessage();

        try
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // The edits are made on a freshly loaded settings model, not on the running
            // configuration. They only take effect through SaveSettingsAndRefresh.
            var model = LoadSettings();

            // Only the "Network" category is accepted. Any other category returns a "Not
            // implemented" message with StatusOk false, before the data is parsed.
            if (!IsCategoryType(categoryName, new[] { "Network" }))
            {
                message.Message = "Not implemented. Cannot find SaveNetworkThresholds operation for category '" + categoryName + "'.";
                message.StatusOk = false;

                return CreateExecuteResponse(message);
            }

            // The group is looked up inside the loaded model, so the field assignments below
            // change the object that gets saved.
            var (group, _) = GetGroupAndServerFromApplicationNameFromModel(applicationName, model);

            // A malformed or empty JSON body fails here, or at the assignments that follow, and
            // lands in the catch block as an error response.
            var networkThresholds = JsonConvert.DeserializeObject<NetworkThresholds>(data);

            // All seven NetworkUsageLimit fields are overwritten together. A property missing from
            // the JSON body gets NetworkThresholds' default value rather than keeping the old
            // setting.
            group.NetworkUsageLimit.EvaluationType = networkThresholds.EvaluationType;
            group.NetworkUsageLimit.ErrorLimit = networkThresholds.ErrorLimit;
            group.NetworkUsageLimit.WarningLimit = networkThresholds.WarningLimit;
            group.NetworkUsageLimit.ErrorQuota = networkThresholds.ErrorQuota;
            group.NetworkUsageLimit.WarningQuota = networkThresholds.WarningQuota;
            group.NetworkUsageLimit.Duration = networkThresholds.Duration;
            group.NetworkUsageLimit.Description = networkThresholds.Description;

            // Persists the model and refreshes the running configuration. The success message is
            // only set after this returns without throwing.
            SaveSettingsAndRefresh(model);

            message.StatusOk = true;
            message.Message = "Successfully saved network configuration";
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot save network thresholds for '" + resourceName + "'.", ex, resourceName);
        }

        return CreateExecuteResponse(message);
    }

    /// <summary>
    /// Gets the details of a ping resource, including its response time statistics.
    /// </summary>
    /// <param name="resourceName">The name of the Resource</param>
    /// <param name="categoryName">The category of the resource</param>
    /// <param name="applicationName">The name of the Application (computer) in question</param>
    /// <param name="collection">Collection is empty.</param>
    /// <returns>If success - the ping details. Otherwise - an error message.</returns>
    internal ApiCollection Ping_Details(string resourceName, string categoryName, string applicationName, Collection collection)
    {
        try
        {
            var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

            // The ping option is matched by an exact Name comparison with the resource name. Its
            // Address then selects which recorded response times below belong to it.
            var pingOption = group.PingOptions.FirstOrDefault(p => p.Name == resourceName);

            // Get the Ping History of the server
            double responseTimeMean = 0;
            // When the server has no recorded response times, or the list is null, all three
            // statistics stay at zero.
            double latestResponseTime = 0;
            var lostResponses = 0;

            if (windowsServer.PingResponseTimes is { Count: > 0 })
            {
                // Only entries whose address matches the ping option, compared by Strings.Compare
                // with true as third argument, go into the mean. If none match, LINQ's Average
                // throws InvalidOperationException, which the catch block turns into an error
                // response.
                responseTimeMean = windowsServer.PingResponseTimes
                                                .Where(po => Strings.Compare(po.Address, pingOption.Address, true))
                                                .Average(a => a.ResponseTime);

                // "Latest" is simply the first matching entry in list order. The value depends on
                // how PingResponseTimes is ordered when it is filled.
                latestResponseTime = windowsServer.PingResponseTimes
                                                  .FirstOrDefault(po => Strings.Compare(po.Address, pingOption.Address, true)).ResponseTime;

                // This counts the entries whose address matches the ping option, using the same
                // comparison as the two statistics above.
                lostResponses = windowsServer.PingResponseTimes
                                             .Count(po => Strings.Compare(po.Address, pingOption.Address, true));
            }

            // The statistics are sent with the "Ping_Details" template through the same helper
            // that the threshold edit forms use.
            return CreateThresholdEditResponse(new
            {
                application = group.Name,
                applicationDescription = group.Description,
                server = windowsServer.HostName ?? windowsServer.Name,
                host = windowsServer.Address,
                description = windowsServer.Description,
                name = resourceName,
                applicationref = applicationName,
                category = categoryName,
                targethost = windowsServer.Address,
                pinghost = pingOption.Address,
                hostdescription = pingOption.Description,
                lostresponses = lostResponses,
                responseTimeMean,
                latestResponseTime,
                thresholds = new
                {
                    duration = pingOption.Duration,
                    warningLimit = pingOption.WarningLimit,
                    errorLimit = pingOption.ErrorLimit
                }
            }, "Ping_Details");
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot provide details for ping resource: '" + resourceName + "'.", ex, resourceName);
        }
    }

    /// <summary>
    /// Returns the same identity and threshold fields as Ping_Details, without the response-time
    /// statistics, together with hasMultipleServers and the "Ping_Edit" template.
    /// </summary>
    internal ApiCollection Ping_EditDetails(string resourceName, string categoryName, string applicationName, Collection collection)
    {
        try
        {
            var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

            var pingOption = group.PingOptions.FirstOrDefault(p => p.Name == resourceName);

            return CreateThresholdEditResponse(new
            {
                application = group.Name,
                applicationDescription = group.Description,
                hasMultipleServers = group.Servers.Count > 1,
                server = windowsServer.HostName ?? windowsServer.Name,
                host = windowsServer.Address,
                description = windowsServer.Description,
                name = resourceName,
                category = categoryName,
                applicationref = applicationName,
                targethost = windowsServer.Address,
                pinghost = pingOption.Address,
                hostdescription = pingOption.Description,
                thresholds = new
                {
                    duration = pingOption.Duration,
                    warningLimit = pingOption.WarningLimit,
                    errorLimit = pingOption.ErrorLimit
                }
            }, "Ping_Edit");
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot edit ping resource: '" + resourceName + "'.", ex, resourceName);
        }
    }

    /// <summary>
    /// A operation method to save all ping monitoring performance indices. Replace the existing settings.
    /// </summary>
    /// <param name="resourceName">The name of the Resource to update</param>
    /// <param name="categoryName">The category of the resource</param>
    /// <param name="applicationName">The name of the Application (computer) in question</param>
    /// <param name="data">JSON formmatted string holding the properties to set.</param>
    /// <returns>Returns the result of the operation</returns>
    public ApiCollection SavePingThresholds(string resourceName, string categoryName, string applicationName, string data)
    {
        // The message starts as successful, and every failure branch below sets StatusOk false or
        // returns an error response on its own.
        var message = new ExecutedActionMessage { StatusOk = true };

        try
        {
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            var model = LoadSettings();

            // Only the "Ping" category is accepted, and it is checked before the model is searched
            // or the JSON body is parsed.
            if (!IsCategoryType(categoryName, new[] { "Ping" }))
            {
                message.Message = "Not implemented. Cannot find SavePingThresholds operation for category '" + categoryName + "'.";
                message.StatusOk = false;

                return CreateExecuteResponse(message);
            }

            // The first element of the returned pair is the object whose PingOptions hold the
            // resource being edited.
            var (windowsServer, _) = GetGroupAndServerFromApplicationNameFromModel(applicationName, model);

            if (windowsServer != null)
            {
                var pingsSetting = JsonConvert.DeserializeObject<PingThresholds>(data);

                // The ping option is again found by exact Name match. Only its four threshold
                // fields are replaced, and Address and Name keep their saved values.
                var stagedPingOption = windowsServer.PingOptions.FirstOrDefault(p => p.Name == resourceName);

                stagedPingOption.ErrorLimit = pingsSetting.ErrorLimit;
                stagedPingOption.WarningLimit = pingsSetting.WarningLimit;
                stagedPingOption.Duration = pingsSetting.Duration;
                stagedPingOption.Description = pingsSetting.Description;

                // Any errors reported through the out parameter turn into an error response. In
                // that case the reload below is skipped.
                SaveSettingsAndClearCache(model, out var errors);

                if (errors.Count > 0)
                {
                    message.StatusOk = false;
                    message.Message = "Save failed. Please review and adjust the monitoring configuration for resource '" + resourceName + "'. Then, retry the operation.";

                    return CreateSafeErrorResponse(message.Message, null, resourceName);
                }

                // The source manager is reloaded only after a save that reported no errors, so the
                // running monitors see the new thresholds.
                _sourceManager.Reload();

                message.StatusOk = true;
                message.Message = "Successfully saved Ping monitoring configuration for resource: " + resourceName + ".";
            }
            else
            {
                return CreateSafeErrorResponse(
                    "The Application name '" + applicationName + "'. Did not match with any one of the Application exists within Model.", null,
                    resourceName);
            }
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot save ping settings for resource '" + resourceName + "'.", ex, resourceName);
        }

        return CreateExecuteResponse(message);
    }

    /// <summary>
    /// The caller passes in the group, the server and the collection that gets filled. The
    /// collection gets its template and an OK response even when no script matches, and then
    /// carries no item.
    /// </summary>
    internal ApiCollection PowerShell_Details(string resourceName, string categoryName, string applicationName, Collection collection, GroupConfiguration group, WindowsServerEntry windowsServer)
    {
        try
        {
            var (scriptCollection, script) = FindPowerShellScript(group, resourceName);

            if (script != null)
            {
                // The details field is the matching PowerShellsUsages entry serialised to JSON,
                // then UTF-8 encoded and base64 encoded. When no entry matches, Newtonsoft
                // serialises null, so the field encodes the text "null".
                var data = new
                {
                    application = group.Name,
                    applicationDescription = group.Description,
                    scriptCollection = scriptCollection?.Name,
                    scriptCollectionDescription = scriptCollection?.Description,
                    hasMultipleServers = group.Servers.Count > 1,
                    displayName = script.DisplayName,
                    category = categoryName,
                    applicationname = applicationName,
                    server = windowsServer.HostName ?? windowsServer.Name,
                    host = windowsServer.Address,
                    description = windowsServer.Description,
                    scriptDescription = script.Description,
                    details = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(windowsServer.PowerShellsUsages
                                                                                                                     .FirstOrDefault(psu =>
                                                                                                                                         Strings.Compare(psu.Name, resourceName, true)))))
                };

                // The collection's Items list is expected to already exist, since the method only
                // appends to it.
                collection.Items.Add(new Item { Data = data });
            }

            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "PowerShell_Details", "PowerShell_ActionResult" });

            return Response_Ok_WithEtag(collection);
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse(
                "Cannot retrieve PowerShell script details for '" + resourceName + "' on Windows Server '" + applicationName + "' (group configuration '" + group.Name + "').", ex,
                resourceName);
        }
    }

    /// <summary>
    /// Gets the PowerShell scripts
    /// </summary>
    /// <param name="resourceName">The name of the resource</param>
    /// <param name="categoryName">The category of the resource</param>
    /// <param name="applicationName">The name of the computer (in lower case text)</param>
    /// <returns>Return the scripts that can be run</returns>
    public ApiCollection PowerShell_ActionScripts(string resourceName, string categoryName, string applicationName)
    {
        // The arguments are rewritten before the try block, so an exception thrown by
        // StandardUrlEncoded is not caught here.
        StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        try
        {
            var collection = new Collection { Items = new List<Item>() };
            var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);
            var (scriptCollection, script) = FindPowerShellScript(group, resourceName);

            if (script != null)
            {
                var data = new
                {
                    application = group.Name,
                    applicationDescription = group.Description,
                    scriptCollection = scriptCollection?.Name,
                    scriptCollectionDescription = scriptCollection?.Description,
                    displayName = script.DisplayName,
                    category = categoryName,
                    applicationname = applicationName,
                    server = windowsServer.HostName ?? windowsServer.Name,
                    host = windowsServer.Address,
                    description = windowsServer.Description,
                    scriptDescription = script.Description,
                    scripts = script.UserActions.Where(ps => ps.Enabled).Select(ps => new
                    {
                        displayName = ps.DisplayName,
                        description = ps.Description,
                        b64EncodedDisplayName = Convert.ToBase64String(Encoding.UTF8.GetBytes(ps.DisplayName))
                    }).ToList()
                };

                collection.Items.Add(new Item { Data = data });
            }

            // The template list is set whether or not a script was found, so a missing script
            // gives an OK response with no items.
            collection.Template = GetTemplates(new List<string> { "_CommonScripts", "PowerShell_ListActions", "PowerShell_ActionResult" });

            return Response_Ok_WithEtag(collection);
        }
        catch (Exception ex)
        {
            return CreateSafeErrorResponse("Cannot view action scripts for '" + resourceName + "'.", ex, resourceName);
        }
    }

    /// <summary>
    /// Executes the First PowerShell script as User of Action
    /// </summary>
    /// <param name="resourceName">Resource Name</param>
    /// <param name="categoryName">Category holder of the server</param>
    /// <param name="applicationName">Name of the application, aka server</param>
    /// <returns>Operation status</returns>
    public ApiCollection PowerShell_ExecuteActionScript_First(string resourceName, string categoryName, string applicationName)
    {
        return PowerShell_ExecuteActionScript_FirstOrLast(resourceName, categoryName, applicationName, true);
    }

    /// <summary>
    /// Executes the Last PowerShell script as User of Action
    /// </summary>
    /// <param name="resourceName">Resource Name</param>
    /// <param name="categoryName">The name of the category holder of the server.</param>
    /// <param name="applicationName">Name of the application, aka server</param>
    /// <returns>Operation status</returns>
    public ApiCollection PowerShell_ExecuteActionScript_Last(string resourceName, string categoryName, string applicationName)
    {
        return PowerShell_ExecuteActionScript_FirstOrLast(resourceName, categoryName, applicationName, false);
    }

    /// <summary>
    /// Shared by the First and Last endpoints. isFirst chooses index 0 or the last index of the
    /// script's UserActions list, which is not filtered by Enabled. The chosen action is run by
    /// display name through PowerShell_ExecuteActionScript.
    /// </summary>
    private ApiCollection PowerShell_ExecuteActionScript_FirstOrLast(string resourceName, string categoryName, string applicationName, bool isFirst)
    {
        StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        // This is the two-argument Strings.Compare. Any category it does not match falls through
        // to the "not valid" error at the end.
        if (Strings.Compare(categoryName, "PowerShell"))
        {
            // First, Get the Applicaion, and Resource in question
            var (_, script) = FindPowerShellScript(GetGroupAndServerFromApplicationName(applicationName).Item1, resourceName);

            if (script != null && script.UserActions.Count > 0)
            {
                // The list is known to be non-empty here, so indexing the first or last action is
                // safe.
                var scriptToExecute = isFirst ? script.UserActions[0] : script.UserActions[script.UserActions.Count - 1];

                try
                {
                    // Only an exception thrown by the execution itself is caught here. Errors
                    // during the group or script lookup above are not inside any try block in this
                    // method.
                    PowerShell_ExecuteActionScript(resourceName, categoryName, applicationName, scriptToExecute.DisplayName);

                    return CreateExecuteResponse(new ExecutedActionMessage
                    {
                        StatusOk = true,
                        Message = "User script '" + scriptToExecute.DisplayName + "' executed successfully on server '" + applicationName + "'."
                    });
                }
                catch (Exception ex)
                {
                    return CreateSafeErrorResponse("Cannot execute user script '" + scriptToExecute.DisplayName + "' on server '" + applicationName + "'.", ex, resourceName);
                }
            }

            // Reached when no script matches the resource name, or the script has no user actions.
            return CreateSafeErrorResponse("There are no User Scripts available to Execute. This is a configuration error, please contact the System Administrator", null, resourceName);
        }
        return CreateSafeErrorResponse("The category '" + categoryName + "' is not valid for this action.", null, resourceName);
    }
}
