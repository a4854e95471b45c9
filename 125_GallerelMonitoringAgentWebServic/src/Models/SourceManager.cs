/*
 * Keeps the enabled web services in step with the settings and assembles the data source handed
 * out by GetSource. Init and Reload match configured services against the active ones with
 * INameUri_Comparer. Active services that are removed or disabled go into a deleted list, unseen
 * enabled ones into a new list, and known ones into an updated list; callers read these lists and
 * take entries off once handled. On Init only, saved response-time history is read from
 * Metrics.json in the program folder and attached to new services. GetSource waits for each active
 * service to stop updating, then gathers its resources.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.WebServices.Helpers;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Metrics;
using Gallerel.MonitoringAgent.WebServices.Models.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Gallerel.MonitoringAgent.WebServices.Models;

public class SourceManager : Log4NetLogger
{
    public ExtendedServiceSettings _settings;

    public SourceManager(ref IServiceSettings settings) : base(ref settings, "SourceManager")
    {
        // Casting an interface to a class throws InvalidCastException if the settings object is
        // any other type.
        _settings = (ExtendedServiceSettings)settings;

        HasMajorError = false;

        // One Source object is reused for the manager's lifetime. GetSource refills its Resources
        // on every call instead of building a new one.
        _source = new Source
        {
            Extensions = SourceExtensions.ShowCathegories,
            Categories = CategoriesHelper.CreateCategories()
        };

        _activeWebServices = new List<WebService>();
        _deletedWebServices = new List<WebService>();
        _newWebServices = new List<WebService>();
        _updatedWebServices = new List<WebService>();
    }

    private readonly Source _source;
    public bool HasMajorError { get; set; }

    /// <summary>
    /// Services currently being monitored. Code in this class only reads this list and copies
    /// ApplicationId onto its entries.
    /// </summary>
    public List<WebService> _activeWebServices;
    
    private List<WebService> _deletedWebServices;
    private List<WebService> _newWebServices;
    private List<WebService> _updatedWebServices;

    /// <summary>
    /// Debug messages are written only when EnableDebugOutput is set.
    /// </summary>
    protected void LogDebug(string msg)
    {
        if (_settings.EnableDebugOutput)
            Log(msg, LogLevel.DEBUG);
    }

    /// <summary>
    /// Returns the shared Source, not a copy, so a later call refills the same object the caller
    /// holds.
    /// </summary>
    public Source GetSource()
    {
        var sw = new Stopwatch();

        sw.Start();

        _source.Applications = _settings.Applications;

        // Cleared first so that a service no longer active stops contributing resources.
        _source.Resources.Clear();

        foreach (var ws in _activeWebServices)
        {
            // Polls every 50 ms with no time limit, blocking the caller until that service's
            // update finishes.
            while (ws.Updating)
            {
                // If the Web Service is Updating, wait for it to finish.
                Thread.Sleep(50);
            }
            // Each service contributes up to two resources, its main one and its certificate one,
            // each skipped while null.
            if (ws.Resource != null)
                _source.Resources.Add(ws.Resource);
            if (ws.ResourceCertificate != null)
                _source.Resources.Add(ws.ResourceCertificate);
        }

        var waitingTimeInMilliseconds = sw.Elapsed.TotalMilliseconds;

        if (waitingTimeInMilliseconds > 0)
            LogDebug($"Time used to deliver source {sw.Elapsed.TotalMilliseconds} ms after waiting for data update in {waitingTimeInMilliseconds} ms");
        else
            LogDebug($"Time used to deliver source {sw.Elapsed.TotalMilliseconds} ms");

        return _source;
    }

    public void Init()
    {
        // Only the first run also loads saved metrics from the file.
        CheckForChanges(true);
    }

    public void Reload()
    {
        CheckForChanges(false);
    }

    private void CheckForChanges(bool firstRun)
    {
        // NOTE Reload Settings, if there are changes...
        var webServiceComparer = new INameUri_Comparer();

        // Only first Run...
        MetricsModel? metricsInFile = null;
        if (firstRun)
        {
            try
            {
                // A read or parse failure, such as a missing Metrics.json, is swallowed. The
                // finally block turns a failure or a null result from an empty file into an empty
                // MetricsModel, so startup continues without history.
                metricsInFile = ReadFromMetricsFileJson<MetricsModel>();
            }
            catch
            {
                // ignore metrics missing
            }
            finally
            {
                metricsInFile ??= new MetricsModel();
            }
        }

        // A service counts as deleted when it is active but no longer has an enabled matching
        // entry in settings. The list is rebuilt on every check, replacing any entries still
        // waiting from before.
        _deletedWebServices = _activeWebServices.Where(s =>
            !_settings.WebServices.Any(w => webServiceComparer.Equals(w, s) && w.Enabled)).ToList();

        foreach (var service in _settings.WebServices)
        {
            if (service.Enabled)
            {
                // Update in Source...
                if (_activeWebServices.Contains(service, webServiceComparer))
                {
                    // Only ApplicationId is copied onto the active instance, and the settings
                    // object itself goes into the updated list. Single throws if more than one
                    // active entry matches.
                    _activeWebServices.Single(s => webServiceComparer.Equals(s, service)).ApplicationId =
                        service.ApplicationId;

                    // Add to UpdatedWebServices (if not there already)...
                    if (_updatedWebServices is null)
                        _updatedWebServices = new List<WebService>();
                    // Deduplicated with the comparer, so repeated reloads before
                    // GetUpdatedServicesAndReset add a service once.
                    if (!_updatedWebServices.Contains(service, webServiceComparer))
                        _updatedWebServices.Add(service);
                }
                else
                {
                    if (_newWebServices == null)
                        _newWebServices = new List<WebService>();

                    // A service still waiting in the new list is not re-added or given metrics
                    // again on later reloads.
                    if (!_newWebServices.Contains(service, webServiceComparer))
                    {
                        if (firstRun && metricsInFile is not null && metricsInFile.Metrics != null)
                        {
                            // Saved history is matched to the service with the same comparer used
                            // against the settings.
                            var metricInFile = metricsInFile.Metrics.FirstOrDefault(m =>
                                webServiceComparer.Equals(m, service));

                            if (metricInFile is not null)
                            {
                                service.ResponseTimesMetrics = new ValueMetrics(metricInFile.ResponseTime);
                            }
                        }

                        // Ensure there is a metrics object initialized
                        if (service.ResponseTimesMetrics is null)
                        {
                            // Makes sure a new service has a metrics object, either loaded from
                            // the file or empty, before it is queued.
                            service.ResponseTimesMetrics = new ValueMetrics();
                        }

                        _newWebServices.Add(service);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list, not a copy. Each Init or Reload replaces it with a new list.
    /// </summary>
    public List<WebService> GetDeletedServices()
    {
        return _deletedWebServices;
    }

    /// <summary>
    /// Returns the live list, not a copy. It keeps its entries across reloads until they are
    /// removed.
    /// </summary>
    public List<WebService> GetNewServices()
    {
        return _newWebServices;
    }

    /// <summary>
    /// Hands over the current list and starts a fresh one, so each queued update is returned once.
    /// </summary>
    public List<WebService> GetUpdatedServicesAndReset()
    {
        var services = _updatedWebServices;
        _updatedWebServices = new List<WebService>();
        return services;
    }

    public void RemoveFromNewServices(List<WebService> newServices)
    {
        while (newServices.Count > 0)
            _newWebServices.Remove(newServices[0]);
    }

    public void RemoveFromDeletedServices(List<WebService> deletedServices)
    {
        while (deletedServices.Count > 0)
            _deletedWebServices.Remove(deletedServices[0]);
    }

    private static string ReadFromMetricsFile()
    {
        // read JSON directly from a file
        string json;
        // Metrics.json lives in the program's folder, not in the working directory (under Mono the
        // process's main module is the runtime, not the program).
        using (var sr = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metrics.json")))
        {
            json = sr.ReadToEnd();
            sr.Close();
        }

        return json;
    }

    private static void WriteToMetricsFile(string metrics)
    {
        // Creates the file or overwrites an existing one.
        System.IO.File.WriteAllText(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Metrics.json"),
            metrics);
    }

    public static void WriteToMetricsFileJson<T>(T settingsModel)
    {
        // Writes compact one-line JSON. JObject.FromObject throws for values that do not serialize
        // to a JSON object, such as arrays.
        WriteToMetricsFile(JObject.FromObject(settingsModel).ToString(Formatting.None));
    }

    private static T ReadFromMetricsFileJson<T>()
    {
        // Returns default(T), which is null for classes, when the file is empty.
        return JsonConvert.DeserializeObject<T>(ReadFromMetricsFile());
    }
}
