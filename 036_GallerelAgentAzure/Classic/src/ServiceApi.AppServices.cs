/*
 * Handles starting, stopping and running web sites, container apps and Web Jobs, and serves their
 * run history and output downloads. Every action here except WebSiteDetailsOnSync asks
 * ActionArguments for the subscription, resource group and a parent name (the site, for Web Jobs)
 * and returns early when it hands back a response. It then builds a manager for that scope and
 * calls Azure. Start and Stop share StartOrStop, and the three Web Job actions share WebJobAction,
 * each picking its path by category string. History sends each category to its own builder, and
 * outputs leave as UTF-8 text files made by TextFile.
 */
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using System;
using System.Linq;
using System.Text;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The routes of web sites, container apps and Web Jobs: start, stop, run, their history and
    /// its output; and History, which each category with a history answers in its own way.
    /// </summary>
    public partial class ServiceApi
    {
        public ApiCollection Start(string resourceName, string categoryName, string applicationName) =>
            StartOrStop(resourceName, categoryName, applicationName, true);

        public ApiCollection Stop(string resourceName, string categoryName, string applicationName) =>
            StartOrStop(resourceName, categoryName, applicationName, false);

        /// <summary>
        /// Starts or stops a web site (web app or function app) or a container app in Azure.
        /// </summary>
        private ApiCollection StartOrStop(string resourceName, string categoryName, string applicationName, bool start)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out _);
            if (response != null)
                return response;

            // The verb is reused in every message, so a refused stop reads 'can not stop'.
            var verb = start ? "start" : "stop";
            try
            {
                bool done;
                // The category picks the manager. Web and function apps use a WebSitesManager
                // scoped to the resource group, while container apps use ContainerAppManager with
                // the group passed on each call. Any other category is refused before Azure is
                // called.
                switch (categoryName)
                {
                    case "Web Site - Web App":
                    case "Web Site - Function App":
                        var webSites = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                        done = start ? webSites.Start(resourceName) : webSites.Stop(resourceName);
                        break;
                    case "Container App":
                        var containerApps = new ContainerAppManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
                        done = start ? containerApps.Start(resourceGroup, resourceName) : containerApps.Stop(resourceGroup, resourceName);
                        break;
                    default:
                        return Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' can not {verb}");
                }

                // A false result from the manager becomes an Error result, not an exception;
                // Failed is reached only by thrown errors.
                return done
                    ? Executed("Success", $"The {categoryName} '{resourceName}' was asked to {verb}")
                    : Executed("Error", $"Unknown error, please check Azure Portal for more information. The {categoryName} '{resourceName}' could not {verb}", false);
            }
            catch (Exception ex)
            {
                return Failed($"{verb} the {categoryName} '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Start and stop apply only to continuous Web Jobs and run only to triggered ones;
        /// WebJobAction checks the category.
        /// </summary>
        public ApiCollection StartWebJob(string resourceName, string categoryName, string applicationName) =>
            WebJobAction(resourceName, categoryName, applicationName, "Web Job - Continuous", "start", (manager, site, name) => manager.StartContinuousWebJob(site, name));

        public ApiCollection StopWebJob(string resourceName, string categoryName, string applicationName) =>
            WebJobAction(resourceName, categoryName, applicationName, "Web Job - Continuous", "stop", (manager, site, name) => manager.StopContinuousWebJob(site, name));

        /// <summary>
        /// The run call's out value is discarded; only the bool decides success.
        /// </summary>
        public ApiCollection RunWebJob(string resourceName, string categoryName, string applicationName) =>
            WebJobAction(resourceName, categoryName, applicationName, "Web Job - Triggered", "run", (manager, site, name) => manager.RunTriggeredWebJob(site, name, out _));

        /// <summary>
        /// Starts, stops or runs the Web Job of the site the application name ends with.
        /// </summary>
        private ApiCollection WebJobAction(string resourceName, string categoryName, string applicationName, string category, string verb, Func<WebSitesManager, string, string, bool> action)
        {
            // Here the parent name from ActionArguments is the site, and resourceName is the Web
            // Job.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            // The category must equal the expected one exactly, so starting a triggered job
            // answers 400 without calling Azure.
            if (categoryName != category)
                return Response_BadRequest("1", "Input data incorrect", $"Only a {category} can {verb}");

            try
            {
                var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                return action(manager, site, resourceName)
                    ? Executed("Success", $"The Web Job '{resourceName}' of '{site}' was asked to {verb}")
                    : Executed("Error", $"Unknown error, please check Azure Portal for more information. The Web Job '{resourceName}' of '{site}' could not {verb}", false);
            }
            catch (Exception ex)
            {
                return Failed($"{verb} the Web Job '{resourceName}' of '{site}'", ex);
            }
        }

        public ApiCollection History(string resourceName, string categoryName, string applicationName, int page)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var parent);
            if (response != null)
                return response;

            try
            {
                // Each category builds its own view model. The page is used only for functions,
                // and pipeline history is asked for with null as its last argument.
                switch (categoryName)
                {
                    case "Web Job - Triggered":
                    case "Web Job - Continuous":
                        return View(GetWebJobHistory(subscription, resourceGroup, parent, resourceName, categoryName), "WebJobHistory");
                    case "Function":
                        return View(GetFunctionHistory(subscription, resourceGroup, parent, resourceName, page), "FunctionHistory");
                    case "Data Factory Pipeline":
                    case "Data Factory Pipeline - Failed Run":
                        return View(GetPipelineHistory(subscription, resourceGroup, parent, resourceName, categoryName, null), "PipelineHistory");
                    default:
                        return Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' has no history");
                }
            }
            catch (Exception ex)
            {
                return Failed($"present the history of the {categoryName} '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// A triggered Web Job's runs, newest first, each with its output address; a continuous
        /// one's status with its console log.
        /// </summary>
        private WebJobHistoryViewModel GetWebJobHistory(SubscriptionSettings subscription, string resourceGroup, string site, string name, string categoryName)
        {
            var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
            // Triggered and continuous jobs are read through different calls and give different
            // views, so the category chooses both.
            var triggered = categoryName == "Web Job - Triggered";
            var webJob = triggered ? manager.GetTriggeredWebJob(site, name) : manager.GetContinuousWebJob(site, name);

            // Fields shared by both kinds of job. The portal link is the portal's resource address
            // followed by the job's Azure id.
            var view = new WebJobHistoryViewModel
            {
                Name = name,
                Title = $"{site}/{name}",
                Category = categoryName,
                CategoryName = categoryName,
                SubscriptionName = subscription.DisplayName,
                ResourceGroupName = resourceGroup,
                Command = webJob.Properties?.Run_Command,
                State = webJob.Properties?.Status,
                LinkToWebJob = webJob.Properties?.Url,
                LinkToAzurePortal = "https://portal.azure.com/#resource" + webJob.Id
            };

            // A continuous job has no runs. Its view holds the status plus, when a log address
            // exists, the console text as its description.
            if (!triggered)
            {
                if (!string.IsNullOrWhiteSpace(webJob.Properties?.Log_Url))
                    view.Description = manager.GetContinuousWebJobConsoleText(site, webJob.Properties.Log_Url);
                return view;
            }

            // Runs with missing properties are dropped and the rest sorted newest first by start
            // time. This order drives the row numbers, the latest run and the first row below.
            var runs = manager.GetTriggeredWebJobHistory(site, name).Select(r => r.Properties).Where(r => r != null).OrderByDescending(r => r.Start_Time).ToList();
            var culture = _settings.CultureInfo;

            // Rows are numbered from 1 in that order, and a run without a name shows its id.
            // Duration is end minus start when the end is later, so 10:00:00 to 10:02:30 gives 2
            // minutes 30 seconds; otherwise the run's own duration field is used.
            view.Rows = runs.Select((run, index) => new WebJobHistoryRowViewModel
            {
                Index = index + 1,
                Name = run.Name ?? run.Id,
                Status = run.Status,
                FullPath = run.Output_Url,
                Output_Url = run.Output_Url,
                DateTimeUTC = run.Start_Time.ToString("u"),
                FormattedDateTime = DateTimes.ToFormattedDateTime(run.Start_Time.ToLocalTime(), culture),
                Duration = TimeSpans.ToReadableString(run.End_Time > run.Start_Time ? run.End_Time - run.Start_Time : run.Duration, 1, TimeSpans.DisplayFormat.HoursMinutesSeconds)
            }).ToList();

            // With no runs the last-run fields stay unset. Otherwise they come from the newest
            // run, and Rows[0] is that same run because both come from the sorted list.
            var latest = runs.FirstOrDefault();
            if (latest != null)
            {
                view.LastRunStartDateTimeUTC = latest.Start_Time.ToString("u");
                view.LastRunEndTimeUTC = latest.End_Time.ToString("u");
                view.Duration = view.Rows[0].Duration;
            }

            return view;
        }

        /// <summary>
        /// The output of one run of a triggered Web Job; the identifier is the run's output address.
        /// </summary>
        public ApiCollection DownloadWebJobOutput(string resourceName, string categoryName, string applicationName, string identifier)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            // A blank identifier answers 400 before any Azure call.
            if (string.IsNullOrWhiteSpace(identifier))
                return Response_BadRequest("-1", "Argument for 'identifier' is missing.", "The output address of the run must be provided.");

            try
            {
                var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                // The identifier arrives URL-encoded and is decoded into the output address the
                // manager reads.
                var output = manager.GetTriggeredWebJobOutput(site, Flurl.Url.Decode(identifier, false));
                return Response_Ok(CreateCollection_SingleOk(TextFile($"{resourceName}_output.txt", output)));
            }
            catch (Exception ex)
            {
                return Failed($"download the output of the Web Job '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// The output of every run of a triggered Web Job in one text file, newest first.
        /// </summary>
        public ApiCollection DownloadAllWebJobOutput(string resourceName, string categoryName, string applicationName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                var manager = new WebSitesManager(subscription.AzureAPIConnection, subscription.SubscriptionId, resourceGroup);
                var text = new StringBuilder();

                // Runs without an output address are skipped. The rest, newest first, each get a
                // header line with name or id, status and start time, followed by their output.
                // With no such runs the file is empty.
                foreach (var run in manager.GetTriggeredWebJobHistory(site, resourceName).Select(r => r.Properties).Where(r => !string.IsNullOrWhiteSpace(r?.Output_Url)).OrderByDescending(r => r.Start_Time))
                {
                    text.AppendLine($"===== {run.Name ?? run.Id} {run.Status} {run.Start_Time:u} =====");
                    text.AppendLine(manager.GetTriggeredWebJobOutput(site, run.Output_Url));
                }

                return Response_Ok(CreateCollection_SingleOk(TextFile($"{resourceName}_all_output.txt", text.ToString())));
            }
            catch (Exception ex)
            {
                return Failed($"download the output of the Web Job '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Packs text into a raw plain-text transfer, and null becomes an empty file. Size is the
        /// UTF-8 byte count, so 'é' counts as 2.
        /// </summary>
        private static Transfer TextFile(string name, string text)
        {
            var content = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return new Transfer { Name = name, ContentType = "text/plain", Size = content.Length, Content = content, Format = FileFormat.RAW };
        }

        /// <summary>
        /// The web site's details read again from Azure.
        /// </summary>
        public ApiCollection WebSiteDetailsOnSync(string resourceName, string categoryName, string applicationName, string data) =>
            Details(resourceName, categoryName, applicationName);
    }
}
