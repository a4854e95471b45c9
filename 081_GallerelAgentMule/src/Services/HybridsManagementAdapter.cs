/*
 * Bridges the agent to a separately shipped assembly by loading it from the application base
 * directory and driving its helper class entirely through reflection, so no compile-time reference
 * to that assembly is needed. The constructor resolves the assembly and three types once and keeps
 * them in readonly fields, and IsAvailable gates every public method on all four being present.
 * Each public call takes the Mule settings as JSON and deserializes them into the loaded settings
 * type. It then chooses one environment, builds a fresh helper for it, and lists applications,
 * flows or servers by name. Finally it either copies their properties into plain results or
 * invokes an action by integer id. No helper instance or parsed settings are kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;
using Newtonsoft.Json;

namespace Gallerel.Agent.Mule.Services
{
    /// <summary>
    /// Adapter for the legacy HybridsManagementHelper.
    /// </summary>
    public class HybridsManagementAdapter
    {
        /// <summary>
        /// Set only in the constructor. All four stay null when the file is missing or loading
        /// throws, and one stays null on its own when the assembly loads but that type name isn't
        /// found.
        /// </summary>
        private readonly Assembly? _legacyAssembly;
        private readonly Type? _helperType;
        private readonly Type? _mule4Type;
        private readonly Type? _envType;

        /// <summary>
        /// True only when the assembly and all three types resolved. Each public method checks it
        /// first, and the null-forgiving uses of the type fields after that check depend on it.
        /// </summary>
        public bool IsAvailable => _legacyAssembly is not null && _helperType is not null && _mule4Type is not null && _envType is not null;

        public HybridsManagementAdapter()
        {
            try
            {
                // AppContext.BaseDirectory is the folder the running app was loaded from, so the
                // DLL must be deployed beside the agent's own binaries.
                var baseDir = AppContext.BaseDirectory ?? string.Empty;
                var dllPath = Path.Combine(baseDir, "Gallerel.MonitoringAgent.Mule.dll");
                if (!File.Exists(dllPath))
                {
                    // A missing file is not an error: the fields keep their null defaults and
                    // IsAvailable reports false.
                    return;
                }

                // A bad image or other load failure throws here and is handled by the catch below.
                _legacyAssembly = Assembly.LoadFrom(dllPath);
                // Assembly.GetType(string) returns null rather than throwing when the name isn't
                // found, so a renamed type shows up only as IsAvailable being false.
                _helperType = _legacyAssembly.GetType("Gallerel.MonitoringAgent.Mule.Helpers.HybridsManagementHelper");
                _mule4Type = _legacyAssembly.GetType("Gallerel.MonitoringAgent.Mule.Models.Settings.Mule4Object");
                _envType = _legacyAssembly.GetType("Gallerel.MonitoringAgent.Mule.Models.Settings.AnypointEnvironment");
            }
            catch
            {
                // Clears every field so that nothing from a partially completed load remains after
                // an exception.
                _legacyAssembly = null;
                _helperType = null;
                _mule4Type = null;
                _envType = null;
            }
        }

        /// <summary>
        /// Calls the legacy helper to retrieve application id's for an environment in Mule settings JSON.
        /// Returns a dictionary of application name => id (nullable).
        /// </summary>
        public IDictionary<string, int?> GetApplicationIds(string muleJson)
        {
            // Names compare case-insensitively. For apps "Orders" (Id 12) then "orders" (Id "x"),
            // the second write replaces the value, so the result is one entry with the key
            // "Orders" and a null id.
            var result = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);

            // Returns an empty dictionary, not null, when the legacy assembly is absent, so
            // callers cannot tell this apart from an environment with no applications.
            if (!IsAvailable)
            {
                return result;
            }

            try
            {
                // Deserializing straight into the loaded Mule4Object type hands the helper the
                // object type its constructor takes. Malformed JSON throws and lands in the outer
                // catch.
                var muleObj = JsonConvert.DeserializeObject(muleJson, _mule4Type!);
                if (muleObj is null)
                {
                    return result;
                }

                // find first enabled environment
                var envProp = _mule4Type!.GetProperty("Environments");
                var environments = envProp?.GetValue(muleObj) as IEnumerable;
                // Picks the first environment whose Enabled property is exactly true, else the
                // first environment of all. A missing Enabled reads as null and fails the first
                // pass. With [A disabled, B enabled] this yields B, and with [A disabled, C
                // disabled] it yields A.
                var firstEnv = environments?.Cast<object>().FirstOrDefault(e => (bool?)e.GetType().GetProperty("Enabled")?.GetValue(e) == true)
                               ?? environments?.Cast<object>().FirstOrDefault();

                if (firstEnv is null)
                {
                    return result;
                }

                // instantiate helper: HybridsManagementHelper(Guid callId, object mule, object environment)
                var ctor = _helperType!.GetConstructors().FirstOrDefault();
                // The first public constructor is invoked with a fresh Guid, the settings object
                // and the chosen environment. If its parameters don't match these, Invoke throws
                // and the method returns an empty result.
                var helper = ctor?.Invoke(new object[] { Guid.NewGuid(), muleObj, firstEnv });
                if (helper is null)
                {
                    return result;
                }

                // GetMethod without binding flags finds only a public method. When none exists,
                // method is null, apps becomes null and the result stays empty.
                var method = _helperType.GetMethod("GetApplications");
                var apps = method?.Invoke(helper, null) as IEnumerable;
                if (apps is null)
                {
                    return result;
                }

                foreach (var app in apps)
                {
                    var name = app.GetType().GetProperty("Name")?.GetValue(app) as string;
                    // Name and Id are read from each item's runtime type, so items of any type
                    // work as long as those properties exist.
                    var idObj = app.GetType().GetProperty("Id")?.GetValue(app);
                    int? id = null;
                    if (idObj is not null)
                    {
                        // An id that Convert.ToInt32 cannot handle, such as "x" or a value beyond
                        // Int32 range, becomes null instead of dropping the application. A long
                        // 42, by contrast, gives 42.
                        try { id = Convert.ToInt32(idObj); } catch { id = null; }
                    }

                    if (!string.IsNullOrEmpty(name))
                    {
                        // Items with a null or empty name are dropped, whatever their id.
                        result[name] = id;
                    }
                }
            }
            catch
            {
                // Swallow - best-effort helper
            }

            // Because the catch above falls through to here, an exception midway through the loop
            // returns the applications already added rather than nothing.
            return result;
        }

        /// <summary>
        /// Retrieve per-application performance metrics (best-effort). Values may contain nulls.
        /// </summary>
        public IDictionary<string, HybridMetrics> GetApplicationMetrics(string muleJson)
        {
            // Keyed case-insensitively like GetApplicationIds, so when two applications differ
            // only by case, the metrics of the later one replace the earlier.
            var result = new Dictionary<string, HybridMetrics>(StringComparer.OrdinalIgnoreCase);

            if (!IsAvailable)
            {
                return result;
            }

            try
            {
                var muleObj = JsonConvert.DeserializeObject(muleJson, _mule4Type!);
                if (muleObj is null)
                {
                    return result;
                }

                var envProp = _mule4Type!.GetProperty("Environments");
                var environments = envProp?.GetValue(muleObj) as IEnumerable;
                var firstEnv = environments?.Cast<object>().FirstOrDefault(e => (bool?)e.GetType().GetProperty("Enabled")?.GetValue(e) == true)
                               ?? environments?.Cast<object>().FirstOrDefault();

                if (firstEnv is null)
                {
                    return result;
                }

                var ctor = _helperType!.GetConstructors().FirstOrDefault();
                var helper = ctor?.Invoke(new object[] { Guid.NewGuid(), muleObj, firstEnv });
                if (helper is null)
                {
                    return result;
                }

                var method = _helperType.GetMethod("GetApplications");
                var apps = method?.Invoke(helper, null) as IEnumerable;
                if (apps is null)
                {
                    return result;
                }

                // Looked up with public and non-public instance flags, unlike the other helper
                // methods, so a private GetApplicationPerformance is found too. When it is absent,
                // each named application still gets an empty HybridMetrics entry.
                var perfMethod = _helperType.GetMethod("GetApplicationPerformance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                foreach (var app in apps)
                {
                    var name = app.GetType().GetProperty("Name")?.GetValue(app) as string;
                    var idObj = app.GetType().GetProperty("Id")?.GetValue(app);

                    if (string.IsNullOrEmpty(name))
                        continue;

                    // Created before any lookups so that an application whose performance call
                    // fails is still reported, with its fields unassigned.
                    var metrics = new Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models.HybridMetrics();

                    if (perfMethod is not null && idObj is not null)
                    {
                        try
                        {
                            // Convert.ToInt32 runs inside this try, so an id that won't convert
                            // leaves only this application's metrics empty.
                            var perf = perfMethod.Invoke(helper, new object[] { Convert.ToInt32(idObj) });
                            if (perf is not null)
                            {
                                var appsProp = perf.GetType().GetProperty("Applications");
                                var perfApps = appsProp?.GetValue(perf) as System.Collections.IEnumerable;
                                // Only the first entry of the performance result's Applications
                                // collection is read, and any further entries are ignored.
                                var appPerf = perfApps?.Cast<object>().FirstOrDefault();
                                if (appPerf is not null)
                                {
                                    var metricsProp = appPerf.GetType().GetProperty("Metrics");
                                    var metricsObj = metricsProp?.GetValue(appPerf);
                                    if (metricsObj is not null)
                                    {
                                        // MessageCount.Aggregate.Count
                                        try
                                        {
                                            // Each metric group has its own try, so a failure
                                            // while reading ErrorCount or ResponseTime leaves the
                                            // ProcessedEvents value set here in place.
                                            var messageCount = metricsObj.GetType().GetProperty("MessageCount")?.GetValue(metricsObj);
                                            var aggregate = messageCount?.GetType().GetProperty("Aggregate")?.GetValue(messageCount);
                                            var msgCount = aggregate?.GetType().GetProperty("Count")?.GetValue(aggregate);
                                            // A count beyond Int32 range makes Convert.ToInt32
                                            // throw, which leaves ProcessedEvents unassigned.
                                            if (msgCount is not null) metrics.ProcessedEvents = Convert.ToInt32(msgCount);
                                        }
                                        catch { }

                                        // ErrorCount.Aggregate.Count
                                        try
                                        {
                                            var errorCount = metricsObj.GetType().GetProperty("ErrorCount")?.GetValue(metricsObj);
                                            var aggregateErr = errorCount?.GetType().GetProperty("Aggregate")?.GetValue(errorCount);
                                            var execErrors = aggregateErr?.GetType().GetProperty("Count")?.GetValue(aggregateErr);
                                            if (execErrors is not null) metrics.ExecutionErrors = Convert.ToInt32(execErrors);
                                        }
                                        catch { }

                                        // ResponseTime.Aggregate.Min/Max/Avg
                                        try
                                        {
                                            var resp = metricsObj.GetType().GetProperty("ResponseTime")?.GetValue(metricsObj);
                                            var aggregateResp = resp?.GetType().GetProperty("Aggregate")?.GetValue(resp);
                                            var minObj = aggregateResp?.GetType().GetProperty("Min")?.GetValue(aggregateResp);
                                            var maxObj = aggregateResp?.GetType().GetProperty("Max")?.GetValue(aggregateResp);
                                            var avgObj = aggregateResp?.GetType().GetProperty("Avg")?.GetValue(aggregateResp);
                                            // Response times are kept as text through ToString,
                                            // which follows the current culture, so a double 12.5
                                            // can appear as "12,5" on some locales.
                                            if (minObj is not null) metrics.MinProcessingTime = minObj.ToString();
                                            if (maxObj is not null) metrics.MaxProcessingTime = maxObj.ToString();
                                            if (avgObj is not null) metrics.AverageProcessingTime = avgObj.ToString();
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // best-effort: ignore and leave metrics partially filled
                        }
                    }

                    // Assigned whether or not any metric was filled, so the result holds one entry
                    // per distinct non-empty application name.
                    result[name] = metrics;
                }
            }
            catch
            {
                // Swallow - best-effort helper
            }

            return result;
        }

        /// <summary>
        /// Retrieve servers list for the first enabled environment in Mule settings JSON.
        /// Returns enumerable of (Name, Status) tuples. Best-effort.
        /// </summary>
        public IEnumerable<(string Name, string Status)> GetServers(string muleJson)
        {
            // A list rather than a dictionary: servers keep the order the helper returned, and
            // every entry with a duplicate name is kept.
            var result = new List<(string Name, string Status)>();

            if (!IsAvailable)
            {
                return result;
            }

            try
            {
                var muleObj = JsonConvert.DeserializeObject(muleJson, _mule4Type!);
                if (muleObj is null)
                {
                    return result;
                }

                // find first enabled environment
                var envProp = _mule4Type!.GetProperty("Environments");
                var environments = envProp?.GetValue(muleObj) as IEnumerable;
                var firstEnv = environments?.Cast<object>().FirstOrDefault(e => (bool?)e.GetType().GetProperty("Enabled")?.GetValue(e) == true)
                               ?? environments?.Cast<object>().FirstOrDefault();

                if (firstEnv is null)
                {
                    return result;
                }

                // instantiate helper: HybridsManagementHelper(Guid callId, object mule, object environment)
                var ctor = _helperType!.GetConstructors().FirstOrDefault();
                var helper = ctor?.Invoke(new object[] { Guid.NewGuid(), muleObj, firstEnv });
                if (helper is null)
                {
                    return result;
                }

                var method = _helperType.GetMethod("GetServers");
                var servers = method?.Invoke(helper, null) as IEnumerable;
                if (servers is null)
                {
                    return result;
                }

                foreach (var srv in servers)
                {
                    var name = srv.GetType().GetProperty("Name")?.GetValue(srv) as string;
                    // The as-cast turns a missing or non-string Status into null.
                    var status = srv.GetType().GetProperty("Status")?.GetValue(srv) as string;
                    if (!string.IsNullOrEmpty(name))
                    {
                        // The null-forgiving operator only silences the compiler, so Status in the
                        // tuple can still be null.
                        result.Add((name, status!));
                    }
                }
            }
            catch
            {
                // Swallow - best-effort helper
            }

            return result;
        }

        /// <summary>
        /// Uses the same environment choice as the public listing methods: the first with Enabled
        /// == true, else the first overall. Any failure, including a constructor mismatch, comes
        /// back as null, so the action methods see a single failure signal.
        /// </summary>
        private object? InstantiateHelper(object muleObj)
        {
            try
            {
                // find enabled environment
                var envProp = _mule4Type!.GetProperty("Environments");
                var environments = envProp?.GetValue(muleObj) as IEnumerable;
                var firstEnv = environments?.Cast<object>().FirstOrDefault(e => (bool?)e.GetType().GetProperty("Enabled")?.GetValue(e) == true)
                               ?? environments?.Cast<object>().FirstOrDefault();

                if (firstEnv is null)
                    return null;

                var ctor = _helperType!.GetConstructors().FirstOrDefault();
                var helper = ctor?.Invoke(new object[] { Guid.NewGuid(), muleObj, firstEnv });
                return helper;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Relies on _mule4Type being set, which callers ensure by checking IsAvailable first.
        /// Returns null for malformed JSON or for the JSON literal null.
        /// </summary>
        private object? DeserializeMule(string muleJson)
        {
            try
            {
                var muleObj = JsonConvert.DeserializeObject(muleJson, _mule4Type!);
                return muleObj;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true once the helper's StartApplication call completes without throwing, and
        /// does not inspect whatever value that call returns.
        /// </summary>
        public bool StartApplication(string muleJson, string applicationName)
        {
            if (!IsAvailable) return false;
            var muleObj = DeserializeMule(muleJson);
            if (muleObj is null) return false;
            var helper = InstantiateHelper(muleObj);
            if (helper is null) return false;

            // Only the final action call and its id conversion sit inside a try here, so an
            // exception while listing applications reaches the caller instead of becoming false.
            var method = _helperType!.GetMethod("GetApplications");
            var apps = method?.Invoke(helper, null) as IEnumerable;
            if (apps is null) return false;

            foreach (var app in apps)
            {
                var name = app.GetType().GetProperty("Name")?.GetValue(app) as string;
                var idObj = app.GetType().GetProperty("Id")?.GetValue(app);
                // The first application with a case-insensitive name match and a non-null Id is
                // used. A match with a null Id is skipped and the scan continues, and false means
                // no usable match was found.
                if (string.Equals(name, applicationName, StringComparison.OrdinalIgnoreCase) && idObj is not null)
                {
                    var startMethod = _helperType.GetMethod("StartApplication");
                    if (startMethod is null) return false;
                    try
                    {
                        // The id is converted inside the try, so an id that won't convert returns
                        // false rather than throwing.
                        startMethod.Invoke(helper, new object[] { Convert.ToInt32(idObj) });
                        return true;
                    }
                    catch { return false; }
                }
            }

            return false;
        }

        /// <summary>
        /// Follows StartApplication step for step, differing only in invoking the helper's
        /// StopApplication.
        /// </summary>
        public bool StopApplication(string muleJson, string applicationName)
        {
            if (!IsAvailable) return false;
            var muleObj = DeserializeMule(muleJson);
            if (muleObj is null) return false;
            var helper = InstantiateHelper(muleObj);
            if (helper is null) return false;

            var method = _helperType!.GetMethod("GetApplications");
            var apps = method?.Invoke(helper, null) as IEnumerable;
            if (apps is null) return false;

            foreach (var app in apps)
            {
                var name = app.GetType().GetProperty("Name")?.GetValue(app) as string;
                var idObj = app.GetType().GetProperty("Id")?.GetValue(app);
                if (string.Equals(name, applicationName, StringComparison.OrdinalIgnoreCase) && idObj is not null)
                {
                    var stopMethod = _helperType.GetMethod("StopApplication");
                    if (stopMethod is null) return false;
                    try
                    {
                        stopMethod.Invoke(helper, new object[] { Convert.ToInt32(idObj) });
                        return true;
                    }
                    catch { return false; }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the application, then the named flow within it, and starts that flow by passing
        /// both integer ids to the helper's StartFlow.
        /// </summary>
        public bool StartFlow(string muleJson, string applicationName, string flowName)
        {
            if (!IsAvailable) return false;
            var muleObj = DeserializeMule(muleJson);
            if (muleObj is null) return false;
            var helper = InstantiateHelper(muleObj);
            if (helper is null) return false;

            var appsMethod = _helperType!.GetMethod("GetApplications");
            var apps = appsMethod?.Invoke(helper, null) as IEnumerable;
            if (apps is null) return false;

            foreach (var app in apps)
            {
                var name = app.GetType().GetProperty("Name")?.GetValue(app) as string;
                var appIdObj = app.GetType().GetProperty("Id")?.GetValue(app);
                if (!string.Equals(name, applicationName, StringComparison.OrdinalIgnoreCase) || appIdObj is null) continue;

                var flowsMethod = _helperType.GetMethod("GetFlows");
                // GetFlows takes the application id. This conversion is outside any try, so an
                // application id that won't convert throws to the caller.
                var flows = flowsMethod?.Invoke(helper, new object[] { Convert.ToInt32(appIdObj) }) as IEnumerable;
                // A null flow list ends the whole search with false, even when a later application
                // carries the same name.
                if (flows is null) return false;

                foreach (var flow in flows)
                {
                    var flowNameVal = flow.GetType().GetProperty("Name")?.GetValue(flow) as string;
                    // Flow ids come from Id, falling back to FlowId when Id is absent or null.
                    var flowIdObj = flow.GetType().GetProperty("Id")?.GetValue(flow) ?? flow.GetType().GetProperty("FlowId")?.GetValue(flow);
                    if (string.Equals(flowNameVal, flowName, StringComparison.OrdinalIgnoreCase) && flowIdObj is not null)
                    {
                        var startFlowMethod = _helperType.GetMethod("StartFlow");
                        if (startFlowMethod is null) return false;
                        try
                        {
                            startFlowMethod.Invoke(helper, new object[] { Convert.ToInt32(appIdObj), Convert.ToInt32(flowIdObj) });
                            return true;
                        }
                        catch { return false; }
                    }
                }
            }

            // Reached when no matching application held a flow of that name. Applications sharing
            // the name are each searched in turn before this.
            return false;
        }

        /// <summary>
        /// Runs the same two-level search as StartFlow and ends in the helper's StopFlow with the
        /// application and flow ids.
        /// </summary>
        public bool StopFlow(string muleJson, string applicationName, string flowName)
        {
            if (!IsAvailable) return false;
            var muleObj = DeserializeMule(muleJson);
            if (muleObj is null) return false;
            var helper = InstantiateHelper(muleObj);
            if (helper is null) return false;

            var appsMethod = _helperType!.GetMethod("GetApplications");
            var apps = appsMethod?.Invoke(helper, null) as IEnumerable;
            if (apps is null) return false;

            foreach (var app in apps)
            {
                var name = app.GetType().GetProperty("Name")?.GetValue(app) as string;
                var appIdObj = app.GetType().GetProperty("Id")?.GetValue(app);
                if (!string.Equals(name, applicationName, StringComparison.OrdinalIgnoreCase) || appIdObj is null) continue;

                var flowsMethod = _helperType.GetMethod("GetFlows");
                var flows = flowsMethod?.Invoke(helper, new object[] { Convert.ToInt32(appIdObj) }) as IEnumerable;
                if (flows is null) return false;

                foreach (var flow in flows)
                {
                    var flowNameVal = flow.GetType().GetProperty("Name")?.GetValue(flow) as string;
                    var flowIdObj = flow.GetType().GetProperty("Id")?.GetValue(flow) ?? flow.GetType().GetProperty("FlowId")?.GetValue(flow);
                    if (string.Equals(flowNameVal, flowName, StringComparison.OrdinalIgnoreCase) && flowIdObj is not null)
                    {
                        var stopFlowMethod = _helperType.GetMethod("StopFlow");
                        if (stopFlowMethod is null) return false;
                        try
                        {
                            stopFlowMethod.Invoke(helper, new object[] { Convert.ToInt32(appIdObj), Convert.ToInt32(flowIdObj) });
                            return true;
                        }
                        catch { return false; }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches servers by case-insensitive name and a non-null Id, then passes that id to the
        /// helper's StopServer. True means only that the call did not throw.
        /// </summary>
        public bool StopServer(string muleJson, string serverName)
        {
            if (!IsAvailable) return false;
            var muleObj = DeserializeMule(muleJson);
            if (muleObj is null) return false;
            var helper = InstantiateHelper(muleObj);
            if (helper is null) return false;

            var serversMethod = _helperType!.GetMethod("GetServers");
            var servers = serversMethod?.Invoke(helper, null) as IEnumerable;
            if (servers is null) return false;

            foreach (var srv in servers)
            {
                var name = srv.GetType().GetProperty("Name")?.GetValue(srv) as string;
                var srvIdObj = srv.GetType().GetProperty("Id")?.GetValue(srv);
                if (string.Equals(name, serverName, StringComparison.OrdinalIgnoreCase) && srvIdObj is not null)
                {
                    var stopMethod = _helperType.GetMethod("StopServer");
                    if (stopMethod is null) return false;
                    try
                    {
                        stopMethod.Invoke(helper, new object[] { Convert.ToInt32(srvIdObj) });
                        return true;
                    }
                    catch { return false; }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same lookup as StopServer and ends in the helper's RestartServer. Only the
        /// first matching server is restarted.
        /// </summary>
        public bool RestartServer(string muleJson, string serverName)
        {
            if (!IsAvailable) return false;
            var muleObj = DeserializeMule(muleJson);
            if (muleObj is null) return false;
            var helper = InstantiateHelper(muleObj);
            if (helper is null) return false;

            var serversMethod = _helperType!.GetMethod("GetServers");
            var servers = serversMethod?.Invoke(helper, null) as IEnumerable;
            if (servers is null) return false;

            foreach (var srv in servers)
            {
                var name = srv.GetType().GetProperty("Name")?.GetValue(srv) as string;
                var srvIdObj = srv.GetType().GetProperty("Id")?.GetValue(srv);
                if (string.Equals(name, serverName, StringComparison.OrdinalIgnoreCase) && srvIdObj is not null)
                {
                    var restartMethod = _helperType.GetMethod("RestartServer");
                    if (restartMethod is null) return false;
                    try
                    {
                        restartMethod.Invoke(helper, new object[] { Convert.ToInt32(srvIdObj) });
                        return true;
                    }
                    catch { return false; }
                }
            }

            return false;
        }
    }
}
