/*
 * Holds the latest Logic App snapshot and turns it into a monitoring source. The monitor work item
 * pushes each fetch through UpdateLogicApps, which stores the list and the fetch errors in memory
 * under _sync and writes the list as JSON to result.json beside the entry assembly. GetSource,
 * GetLogicApp and GetLogicApps first poll Updating every 100 ms. It starts true, and this class
 * clears it only at the end of UpdateLogicApps, so these readers wait for the first update.
 * GetSource and GetLogicApp then reread the JSON file under the same lock, while fetch errors live
 * only in memory.
 */
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Gallerel.MonitoringAgent.LogicApps
{
    public class SourceManager : Log4NetLogger
    {
        private MonitoringAgent.LogicApps.Models.ExtendedServiceSettings _settings;
        /// <summary>
        /// Set by UpdateLogicApps, and replaced in GetSource whenever the file holds text;
        /// GetLogicApps hands out this same list reference.
        /// </summary>
        private List<LogicApp> _logicApps { get; set; }
        /// <summary>
        /// Set only by UpdateLogicApps and never written to the file, so it is null before the
        /// first update.
        /// </summary>
        private List<Models.SubscriptionFetchError> _errors { get; set; }
        /// <summary>
        /// Serializes the file write in UpdateLogicApps with the file reads in GetSource and
        /// GetLogicApp.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Volatile so that threads polling Updating see the value written by the updating thread
        /// instead of a cached one.
        /// </summary>
        private volatile bool _updating;

        public bool Updating { get { return _updating; } set { _updating = value; } }
        /// <summary>
        /// File.ReadAllText throws when this file is absent, so the readers depend on an update
        /// having written it first.
        /// </summary>
        string filename = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "result.json");

        /// <summary>
        /// Settings must be an ExtendedServiceSettings or the cast throws. Updating starts true so
        /// that readers block until the first UpdateLogicApps call.
        /// </summary>
        public SourceManager(ref Gallerel.Libraries.Service.Contracts.IServiceSettings settings) : base(ref settings, "SourceManager")
        {
            this._settings = (Models.ExtendedServiceSettings)settings;
            this.Updating = true;
        }

        /// <summary>
        /// Builds a source with two categories, one application per distinct fetch-error name and
        /// per logic app, and resources for each, after waiting out any running update.
        /// </summary>
        internal Gallerel.Libraries.Contracts.DataContracts.Source GetSource()
        {
            // Measures the wait plus the build; delay below captures only the wait.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (Updating)
            {
                if (Updating == false)
                    break;
                System.Threading.Thread.Sleep(100);
            }
            
            var delay = stopwatch.Elapsed.TotalMilliseconds;

            List<LogicApp> logicApps;
            List<Models.SubscriptionFetchError> errors;
            // Reading under the lock keeps a concurrent UpdateLogicApps from rewriting the file
            // mid-read. A blank file leaves the in-memory list as it was.
            lock (_sync)
            {
                string text = System.IO.File.ReadAllText(filename);

                if (!string.IsNullOrWhiteSpace(text))
                    this._logicApps = JsonConvert.DeserializeObject<List<LogicApp>>(System.IO.File.ReadAllText(filename));
                // Local copies taken under the lock, so the loops below use one consistent pair
                // even if an update replaces the fields meanwhile.
                logicApps = this._logicApps;
                errors = this._errors;
            }

            Gallerel.Libraries.Contracts.DataContracts.Source result = new Gallerel.Libraries.Contracts.DataContracts.Source();

            // Category 1 is used for each logic app's state and for fetch errors, and category 2
            // for the evaluation of its runs.
            result.Categories = new List<Gallerel.Libraries.Contracts.DataContracts.Category>()
            {
                new Gallerel.Libraries.Contracts.DataContracts.Category() { CategoryId = 1, Description = "", Name = "Logic App" },
                new Gallerel.Libraries.Contracts.DataContracts.Category() { CategoryId = 2, Description = "", Name = "Logic App - Runs" }
            };

            result.Applications = new List<Gallerel.Libraries.Contracts.DataContracts.Application>();
            result.Resources = new List<Gallerel.Libraries.Contracts.DataContracts.Resource>();

            var subscriptions = logicApps.GroupBy(la => la.subscriptionId);
            // Running application id shared by the error loop and the logic app loop.
            int i = 0;

            // Each fetch error becomes an Unknown resource. Errors with the same subscription id
            // and group list share one application, found again by name. For example, two errors
            // for subscription S with groups A and B both go under 'S/A,B/Unknown' with id 1.
            foreach (Models.SubscriptionFetchError error in errors)
            {
                var errorName = string.Format("{0}/{1}/{2}", error.SubscriptionId, string.Join(",", error.ResourceGroups), "Unknown");
                if (result.Applications.FirstOrDefault(a => a.Name == errorName) == null)
                {
                    i++;
                    result.Applications.Add(new Gallerel.Libraries.Contracts.DataContracts.Application()
                    {
                        ApplicationId = i,
                        Name = errorName,
                        Description = ""
                    });
                }

                result.Resources.Add(new Gallerel.Libraries.Contracts.DataContracts.Resource()
                {
                    CategoryId = 1,
                    ApplicationId = result.Applications.First(a => a.Name == errorName).ApplicationId,
                    Description = "",
                    LogText = error.LogText,
                    Name = string.Format("Logic Apps in {0}", error.SubscriptionName),
                    StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unknown
                });
            }

            // Skips one id after the error applications. With two error applications i is 2 here,
            // so the first logic app gets 3; with no errors it gets 1.
            i++;

            // Each logic app gets its own application id, a category 1 resource for its state and
            // a category 2 resource for its runs.
            foreach (LogicApp logicApp in logicApps)
            {
                string status = string.Empty;
                Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode statusCode;
                // Only the Enabled state is Normal. Disabled and Suspended are reported by name
                // alone, and any other state as 'Logic app state is X', all with Error.
                if (logicApp.state == "Enabled")
                {
                    statusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Normal;
                }
                else
                {
                    statusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                    switch (logicApp.state)
                    {
                        case "Disabled":
                        case "Suspended":
                            status = logicApp.state;
                            break;
                        default:
                            status = string.Format("Logic app state is {0}", logicApp.state);
                            break;
                    }
                }

                result.Applications.Add(new Gallerel.Libraries.Contracts.DataContracts.Application()
                {
                    ApplicationId = i,
                    Name = string.Format("{0}/{1}/{2}", logicApp.subscriptionName, logicApp.resourceGroupName, logicApp.name),
                    Description = ""
                });

                result.Resources.Add(new Gallerel.Libraries.Contracts.DataContracts.Resource()
                {
                    CategoryId = 1,
                    ApplicationId = i,
                    Description = "",
                    LogText = status,
                    Name = logicApp.name,
                    StatusCode = statusCode
                });

                // The monitor work item leaves runs null when its run queries failed, and that
                // case is reported as a Warning.
                if (logicApp.runs == null)
                {
                    result.Resources.Add(new Gallerel.Libraries.Contracts.DataContracts.Resource()
                    {
                        CategoryId = 2,
                        ApplicationId = i,
                        Description = string.Format("The status of the latest runs of the logic app '{0}'.", logicApp.name),
                        LogText = string.Format("Logic app does not yet have a run."),
                        Name = string.Format("{0}", logicApp.name),
                        StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning
                    });
                }
                else
                {
                    var run = new Gallerel.Libraries.Contracts.DataContracts.Resource()
                    {
                        CategoryId = 2,
                        ApplicationId = i,
                        Description = string.Format("The latest evaluated runs of logic app '{0}'.", logicApp.name),
                        Name = logicApp.name
                    };

                    // runs holds the failed runs fetched by the monitor work item, so any entry
                    // marks the resource Error, while an empty list is Normal.
                    if (logicApp.runs.Count > 0)
                    {
                        this.LogDebug(string.Format("'{0}': {1} runs", logicApp.name, logicApp.runs.Count), null);
                        run.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                        run.LogText = string.Format("One or more runs have failed.");
                    }
                    else
                    {
                        this.LogDebug(string.Format("'{0}': No runs", logicApp.name), null);
                        run.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Normal;
                        run.LogText = string.Empty;
                    }

                    result.Resources.Add(run);
                }

                i++;
            }

            // Reports the total time and, separately, the time spent waiting for the update flag.
            if (delay > 0)
                this.LogDebug(string.Format("Time used to deliver source {0} ms after waiting for data update in {1} ms", stopwatch.Elapsed.TotalMilliseconds, delay), null);
            else
                this.LogDebug(string.Format("Time used to deliver source {0} ms", stopwatch.Elapsed.TotalMilliseconds, delay), null);

            return result;
        }

        /// <summary>
        /// Waits like GetSource, then rereads the file and returns the first app whose subscription
        /// name, resource group and name match exactly (case-sensitive). It returns null when the
        /// file is blank or nothing matches, and leaves _logicApps untouched.
        /// </summary>
        internal LogicApp GetLogicApp(string subscriptionName, string resourceGroupName, string logicAppName)
        {
            while (Updating)
            {
                if (Updating == false)
                    break;
                System.Threading.Thread.Sleep(100);
            }

            lock (_sync)
            {
                string text = System.IO.File.ReadAllText(filename);

                if (!string.IsNullOrWhiteSpace(text))
                {
                    List<LogicApp> result = JsonConvert.DeserializeObject<List<LogicApp>>(System.IO.File.ReadAllText(filename));
                    return result.FirstOrDefault(s => s.subscriptionName == subscriptionName && s.resourceGroupName == resourceGroupName && s.name == logicAppName);
                }
                else
                    return null;
            }

        }

        /// <summary>
        /// Called at the end of each monitor run. Holding _sync keeps file readers out during the
        /// rewrite. The finally clears Updating even if the write throws, releasing waiting
        /// readers; _errors then keeps its previous value and the exception reaches the caller.
        /// </summary>
        internal void UpdateLogicApps(List<LogicApp> logicApps, List<Models.SubscriptionFetchError> errors)
        {
            lock (_sync)
            {
                this.Updating = true;
                try
                {
                    this._logicApps = logicApps;
                    File.WriteAllText(filename, Newtonsoft.Json.JsonConvert.SerializeObject(logicApps));
                    this._errors = errors;
                }
                finally
                {
                    this.Updating = false;
                }
            }
        }

        /// <summary>
        /// Waits on the update flag, then returns the in-memory list without taking the lock or
        /// reading the file.
        /// </summary>
        internal List<LogicApp> GetLogicApps()
        {
            while (Updating)
            {
                if (Updating == false)
                    break;
                System.Threading.Thread.Sleep(100);
            }

            return this._logicApps;
        }
    }
}
