/*
 * Turns a raw Windows service enumeration into typed service records, filters them per monitoring
 * group, converts them into monitored resources with a health status, and carries out operator
 * actions on a single service. Collection starts in the task-based GetWindowsServices overload: it
 * waits for the enumeration, reads each entry's properties by name in MapServices, and keeps or
 * drops each service through ShouldIncludeService. The result is stored on the server entry, and
 * ConvertToResources later reads it from there. Every action finds its service in that stored list
 * by the "DisplayName <ServiceName>" string from FormatResourceName, so resource names must be
 * built the same way wherever they are created. Actions that touch the remote service run under
 * the server's account through ServerAccount.RunAsNetworkUser.
 */
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Windows.Services;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Windows.Services;
using Gallerel.MonitoringAgent.WindowsServer.IIS;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using log4net;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using WindowsServiceDetails = Gallerel.Libraries.Models.Generic.Windows.Services.WindowsServiceDetails;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Stateless helper. Its only shared state is the logger and the action timeout, so concurrent
    /// calls for different servers do not interfere with each other.
    /// </summary>
    internal static class WindowsServicesHelper
    {
        /// <summary>
        /// Value written into HTML attribute slots of the details view. An empty string leaves the
        /// control enabled, and this value disables it.
        /// </summary>
        private const string HTML_ATTRIBUTE_DISABLED = "disabled";
        private static readonly ILog log = LogManager.GetLogger("WindowsServicesHelper");
        /// <summary>
        /// Upper bound passed to the start call in ActionTryStart. Its readable form also appears
        /// in that method's timeout message.
        /// </summary>
        static readonly TimeSpan _serviceActionTimeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Every action receives the same defaultFields list instance, so a change to that list
        /// shows up in all five actions. The Name values "Edit" and "WindowsService_Details" are
        /// the same strings that ActionEditServiceDetails puts in ActionName.
        /// </summary>
        internal static List<Action> GetActions(List<Field> defaultFields)
        {
            return new List<Action>()
            {
                new Action() { ActionId = new Guid("9E680A2B-2367-43B3-9BD5-823025B6BE3B"), Name = "Start", DisplayName = "Start", Description = "Send a start command to the Windows Service", Method = "POST", Fields = defaultFields },
                new Action() { ActionId = new Guid("CD096F23-7A6E-4888-A5D8-5710482DDCF4"), Name = "Stop", DisplayName = "Stop", Description = "Send a stop command to the Windows Service", Method = "POST", Fields = defaultFields },
                new Action() { ActionId = new Guid("0887FD4A-8BB8-422B-AF9C-11D04F57C450"), Name = "Restart", DisplayName = "Restart", Description = "Restarts the Windows Service", Method = "POST", Fields = defaultFields },
                new Action() { ActionId = new Guid("9DD9785E-1D57-4573-A8E8-B7537E3D90DA"), Name = "WindowsService_Details", DisplayName = "Details", Description = "Show details for the Windows Service", Method = "GET", Fields = defaultFields },
                new Action() { ActionId = new Guid("230CEFE4-A7DF-44C1-A0C4-C37E7A882FFC"), Name = "Edit", DisplayName = "Edit", Description = "Edit Windows Service", Method = "GET", Fields = defaultFields }
            };
        }

        /// <summary>
        /// Matches only the exact, case-sensitive state texts listed here. Any other value,
        /// including an empty string, gives null, and ConvertToResources reports a null status as
        /// Error.
        /// </summary>
        internal static WindowsServiceStatus? GetWindowsServiceStatus(string status)
        {
            switch (status)
            {
                case "Running":
                    return WindowsServiceStatus.Running;
                case "Stopped":
                    return WindowsServiceStatus.Stopped;
                case "Start Pending":
                    return WindowsServiceStatus.StartPending;
                case "Stop Pending":
                    return WindowsServiceStatus.StopPending;
                case "Continue Pending":
                    return WindowsServiceStatus.ContinuePending;
                case "Pause Pending":
                    return WindowsServiceStatus.PausePending;
                case "Paused":
                    return WindowsServiceStatus.Paused;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only "Auto", "Manual" and "Disabled" are recognised, with exact case. Any other start
        /// mode gives null. ConvertToResources then treats the service as an unknown startup type,
        /// and GetStartMode shows it as "unknown".
        /// </summary>
        private static WindowsServiceStartupType? GetWindowsServiceStartupType(string startMode)
        {
            switch (startMode)
            {
                case "Auto":
                    return WindowsServiceStartupType.Automatic;
                case "Manual":
                    return WindowsServiceStartupType.Manual;
                case "Disabled":
                    return WindowsServiceStartupType.Disabled;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Waits for an enumeration that is already running, using only the time left in the
        /// overall budget that started at startTime, then maps and filters the results for the
        /// group. It never throws. A failure comes back as a WindowsServiceDetail that carries only
        /// the Exception, so callers must check it before they use the list.
        /// </summary>
        internal static WindowsServiceDetail GetWindowsServices(Task<IEnumerable<object>> servicesTask, GroupConfiguration group, WindowsServerEntry windowsServer, DateTime startTime)
        {
            var windowsServiceDetail = new WindowsServiceDetail();

            try
            {
                // The timeout is computed from the shared startTime, so a server polled late in a
                // cycle gets a shorter wait. The message and elapsed time are used only in the
                // timeout report below.
                var timeoutMs = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime, out var timeoutMessage, out var elapsedTime);

                // Calculate remaining timeout for this call
                if (!servicesTask.Wait(timeoutMs))
                {
                    var error = $"Timeout Error. Cannot retrieve Windows services for configured server: " +
                                $"{windowsServer.Name} ({windowsServer.Address}). " +
                                $"Task did not complete within the allotted time. One or more resources are taking too long to respond, " +
                                $"elapsed time in 'ms' is {elapsedTime}";

                    log.Error(error);

                    return new WindowsServiceDetail() { Exception = new TimeoutException(timeoutMessage) }; // Exception thrown in the calling method(s)
                }

                // The call is leading to an exception
                if (servicesTask.Exception != null)
                {
                    throw servicesTask.Exception;
                }

                // Order matters. Mapping turns the loosely typed entries into Service objects
                // before filtering, because the filters work on Service.Name and
                // Service.DisplayName.
                var services = MapServices(servicesTask.Result);
                windowsServiceDetail.WindowsServiceDetails = FilterAndMapServices(services, group, windowsServer);

                LogDebug(string.Format("Added {0} Windows Services to the result for server '{1}'", windowsServiceDetail.WindowsServiceDetails.Count, windowsServer.Name));
            }
            catch (Exception ex)
            {
                // Any failure during waiting, mapping or filtering ends here, including a faulted
                // task surfaced as an AggregateException.
                log.Error(string.Format("Cannot retrieve windows services for server: {0}", windowsServer.Name), ex);

                // Replaces the partly filled detail, so callers never get a half-built list next
                // to an exception.
                windowsServiceDetail = new WindowsServiceDetail() { Exception = ex };
            }

            return windowsServiceDetail;
        }

        /// <summary>
        /// Builds the stored detail records for the services that pass ShouldIncludeService. State
        /// and start mode texts become nullable enums here, so an unrecognised value stays null
        /// instead of failing the whole list.
        /// </summary>
        private static List<WindowsServiceDetails> FilterAndMapServices(List<Service> services, GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            var filteredServices = new List<WindowsServiceDetails>();

            LogDebug($"Refreshed list of Windows Services on server '{windowsServer.Name}', found {services.Count}");

            foreach (var service in services)
            {
                if (ShouldIncludeService(service, group))
                {
                    filteredServices.Add(new WindowsServiceDetails
                    {
                        Description = service.Description,
                        ServiceName = service.Name,
                        DisplayName = service.DisplayName,
                        AccountName = service.StartName,
                        PathToExecutable = service.PathName,
                        Status = GetWindowsServiceStatus(service.State),
                        DelayedAutoStart = service.DelayedAutoStart,
                        StartupType = GetWindowsServiceStartupType(service.StartMode)
                    });
                }
            }
            return filteredServices;
        }

        /// <summary>
        /// The configured filters are exclusions: a service that matches any filter is left out.
        /// With no filters configured, every service is kept except the common services, when
        /// their exclusion is on.
        /// </summary>
        private static bool ShouldIncludeService(Service service, GroupConfiguration group)
        {
            // The pattern is not anchored and the hex group may be empty. A display name that only
            // contains "CDPUserSvc_" or "Sync Host_" still matches and is excluded.
            if (group.WindowsServicesOptions.ExcludeCommonWindowsServices && IsMatchRegularExpression(service.DisplayName, @"(Sync\sHost|CDPUserSvc)_([0-9a-fA-F]*)", "Exclude Common Windows Services", group))
            {
                return false;
            }

            if ((group.WindowsServicesOptions.WindowsServiceFilters == null) || (group.WindowsServicesOptions.WindowsServiceFilters.Count == 0))
            {
                return true;
            }

            return !MatchesAnyFilter(service, group.WindowsServicesOptions.WindowsServiceFilters, group);
        }

        /// <summary>
        /// Checks the filters in order and stops at the first hit. Within one filter, the service
        /// name pattern is tried before the display name pattern. A blank pattern is skipped, so a
        /// filter with both patterns blank never matches anything.
        /// </summary>
        private static bool MatchesAnyFilter(Service service, List<Models.Settings.WindowsServiceFilter> filters, GroupConfiguration group)
        {
            foreach (var filter in filters)
            {
                if (!string.IsNullOrWhiteSpace(filter.ServiceNameFilter) && IsMatchRegularExpression(service.Name, filter.ServiceNameFilter, "Service Name Filter", group))
                {
                    return true;
                }
                if (!string.IsNullOrWhiteSpace(filter.DisplayNameFilter) && IsMatchRegularExpression(service.DisplayName, filter.DisplayNameFilter, "Service Display Name Filter", group))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs only when the application-wide DebugFlag.DebugMode is on, on top of log4net's own
        /// level. The message string is still built by the caller either way.
        /// </summary>
        private static void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                log.Debug(msg);
            }
        }

        /// <summary>
        /// Reads a named value from an entry of unknown shape. For a string-keyed dictionary (as
        /// dynamic or expando objects expose), it tries an exact key and then a case-insensitive
        /// scan. For other objects, it uses reflection, trying an exact public property name first
        /// and then one that ignores case. It returns true whenever the name is found, even when
        /// the value itself is null.
        /// </summary>
        private static bool TryGetPropertyValue(object source, string propertyName, out object value)
        {
            value = null;

            if (source == null || string.IsNullOrWhiteSpace(propertyName))
            {
                return false;
            }

            // The dictionary branch returns before any reflection runs, so a dictionary-shaped
            // entry is never inspected by its CLR properties.
            if (source is System.Collections.Generic.IDictionary<string, object> dictionary)
            {
                if (dictionary.TryGetValue(propertyName, out value))
                {
                    return true;
                }

                foreach (var entry in dictionary)
                {
                    if (string.Equals(entry.Key, propertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = entry.Value;
                        return true;
                    }
                }

                return false;
            }

            var type = source.GetType();
            // An ignore-case lookup can throw when two properties differ only by case. MapServices
            // catches that and skips the entry.
            var property = type.GetProperty(propertyName) ?? type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            if (property == null)
            {
                return false;
            }

            value = property.GetValue(source, null);
            return true;
        }

        /// <summary>
        /// A missing property gives null. A property that exists with a null value gives an empty
        /// string, because Convert.ToString of a null object returns string.Empty. For example, a
        /// null State becomes "", which GetWindowsServiceStatus then maps to null.
        /// </summary>
        private static string GetPropertyAsString(object source, string propertyName)
        {
            if (!TryGetPropertyValue(source, propertyName, out var value))
            {
                return null;
            }

            return Convert.ToString(value);
        }

        /// <summary>
        /// Never returns null. Null entries, entries without a usable Name, and entries that throw
        /// while being read are logged and skipped, so one bad entry does not discard the rest of
        /// the list.
        /// </summary>
        internal static List<Service> MapServices(IEnumerable<object> services)
        {
            var mappedServices = new List<Service>();

            if (services == null)
            {
                log.Error("Windows services enumeration returned null; no services to map.");
                return mappedServices;
            }

            foreach (var dynamicResult in services)
            {
                if (dynamicResult == null)
                {
                    log.Warn("Encountered null entry while mapping Windows services; skipping item.");
                    continue;
                }

                try
                {
                    var name = GetPropertyAsString(dynamicResult, "Name");

                    // Name is the only required field, because action lookups and dependency
                    // matching depend on the service name. The other fields may end up null or
                    // empty.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        log.Error("Failed to map Windows service because required property 'Name' was missing.");
                        continue;
                    }

                    var service = new Service
                    {
                        Name = name,
                        Description = GetPropertyAsString(dynamicResult, "Description"),
                        DisplayName = GetPropertyAsString(dynamicResult, "DisplayName"),
                        PathName = GetPropertyAsString(dynamicResult, "PathName"),
                        StartMode = GetPropertyAsString(dynamicResult, "StartMode"),
                        StartName = GetPropertyAsString(dynamicResult, "StartName"),
                        State = GetPropertyAsString(dynamicResult, "State"),
                    };

                    // DelayedAutoStart can arrive as a real bool or as text. "True" and "false"
                    // parse with any casing, while a value such as "1" fails bool.TryParse and
                    // leaves the property at its default.
                    if (TryGetPropertyValue(dynamicResult, "DelayedAutoStart", out var delayedValue) && delayedValue != null)
                    {
                        if (delayedValue is bool boolValue)
                        {
                            service.DelayedAutoStart = boolValue;
                        }
                        else if (bool.TryParse(Convert.ToString(delayedValue), out var parsedValue))
                        {
                            service.DelayedAutoStart = parsedValue;
                        }
                    }

                    mappedServices.Add(service);
                }
                catch (Exception ex)
                {
                    log.Error("Unexpected error while mapping Windows service entry.", ex);
                }
            }

            return mappedServices;
        }

        /// <summary>
        /// Synchronous variant that fetches all services for an address directly from
        /// WindowsServices. It applies no timeout budget, no group filtering and no mapping step,
        /// and it returns any failure on the detail instead of throwing.
        /// </summary>
        internal static WindowsServiceDetail GetWindowsServices(string address)
        {
            var windowsServiceDetail = new WindowsServiceDetail();
            try
            {
                windowsServiceDetail.WindowsServiceDetails = WindowsServices.GetAll(address);
            }
            catch (Exception ex)
            {
                windowsServiceDetail.Exception = ex;
            }

            return windowsServiceDetail;
        }

        /// <summary>
        /// Needs windowsServer.WindowsServices to be filled in by an earlier collection. When that
        /// collection holds an exception, one "Services" placeholder resource is returned instead
        /// of one resource per service.
        /// </summary>
        internal static System.Collections.Generic.IList<Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            var resources = new List<Resource>();

            if (!windowsServer.WindowsServices.HasException)
            {
                foreach (var service in windowsServer.WindowsServices.WindowsServiceDetails)
                {
                    // Skip disabled services when configuration or policy for the group is to exclude them
                    if (!(group.WindowsServicesOptions.IncludeDisabled) && service.StartupType == WindowsServiceStartupType.Disabled)
                    {
                        continue;
                    }

                    // Skip manual services when configuration or policy is to exclude them
                    if (!(group.WindowsServicesOptions.IncludeManual) && service.StartupType == WindowsServiceStartupType.Manual)
                    {
                        continue;
                    }

                    // Skip unknown startup types when we only want to include automatic services
                    if (!(group.WindowsServicesOptions.IncludeManual) && service.StartupType == null)
                    {
                        continue;
                    }


                    // Offline is only an initial value. Every path below replaces it. The
                    // description shows the startup type's enum name, or nothing when it is null.
                    var resource = new Resource
                    {
                        Name = FormatResourceName(service),
                        CategoryId = WindowsServerCategories.WindowsService,
                        ApplicationId = windowsServer.ApplicationId,
                        StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Offline,
                        Description = string.Format("Startup type: {0}\r\nDescription: {1}", service.StartupType, service.Description)
                    };

                    // Example traces: Running gives Success with empty log text. Stopped with Auto
                    // gives Warning. Stopped with Manual, Disabled or null startup gives Error.
                    // Pending or Paused states give Warning. An unrecognised state (null) gives
                    // Error.
                    if (service.Status == null)
                    {
                        resource.StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                        resource.LogText = "Service status could not be determined.";
                    }
                    else
                    {
                        switch (service.Status.Value)
                        {
                            case WindowsServiceStatus.Running:
                                resource.StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Success;
                                resource.LogText = string.Empty;
                                break;
                            case WindowsServiceStatus.Stopped:
                                {
                                    if (service.StartupType == WindowsServiceStartupType.Automatic)
                                    {
                                        resource.StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Warning;
                                        resource.LogText = "Service is stopped. This may be expected for Trigger Start services.";
                                    }
                                    else
                                    {
                                        resource.StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                                        resource.LogText = "Service is stopped.";
                                    }
                                    break;
                                }
                            default:
                                resource.StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Warning;
                                resource.LogText = "Service is in a non-running state.";
                                break;
                        }
                    }

                    // Called only after status and log text are settled, so whatever it applies
                    // for a general error is not overwritten by the status mapping.
                    PerformanceHelper.SetGeneralError(generalError, resource);

                    resources.Add(resource);
                }
            }
            else
            {
                // Uses the fixed name "Services", so this resource never matches any per-service
                // resource name produced by FormatResourceName.
                var resource = new Resource
                {
                    Name = "Services",
                    ApplicationId = windowsServer.ApplicationId,
                    CategoryId = WindowsServerCategories.WindowsService,
                    StatusCode = Libraries.Contracts.DataContracts.ResourceStatusCode.Offline,
                    LogText = Helpers.LogTextPolicy.BuildRetrievalFailure("Windows Services")
            };

                PerformanceHelper.SetGeneralError(generalError, resource);

                resources.Add(resource);
            }

            return resources;
        }

        /// <summary>
        /// Finds the service in the cached list by its resource name and throws when it is missing,
        /// so the out item is set only when a service was found. Item.Data carries an Error object
        /// whether or not the start succeeds. Only the service-process timeout is caught, and any
        /// other exception from the remote call reaches the caller.
        /// </summary>
        internal static bool ActionTryStart(string resourceName, WindowsServerEntry windowsServer, out Item item)
        {
            var service = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => FormatResourceName(ws).Compare(resourceName));

            if (service != null)
            {
                item = new Item();

                try
                {
                    // The start runs under the server's configured account, because the remote
                    // service controller is reached with that identity.
                    if (ServerAccount.RunAsNetworkUser(windowsServer.GetAccount(), () => WindowsServices.Start(service.ServiceName, windowsServer.Address, _serviceActionTimeout)))
                    {
                        item.Data = new Error { Title = "Service started", Message = $"Service '{resourceName}' on server '{windowsServer.Name}' has been started" };

                        return true;
                    }
                    else
                    {
                        item.Data = new Error { Title = "Service was not started", Message = $"Service '{resourceName}' on server '{windowsServer.Name}' could not be started, highlighting the need for further investigation" };

                        return false;
                    }
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    item.Data = new Error { Title = "Service was not started", Message = $"Service '{resourceName}' on server '{windowsServer.Name}' was not be started within time of " + _serviceActionTimeout.ToReadableString() };

                    return false;
                }
            }
            else
            {
                throw new Exception($"Windows Service '{resourceName}' could not be found on server '{windowsServer.Name}'");
            }
        }

        /// <summary>
        /// Decides using the status cached at the last collection, not the live state. If the cache
        /// says Stopped, no remote call is made, even when the service has started since. In that
        /// case it returns false with an explanation.
        /// </summary>
        internal static bool ActionTryStop(string resourceName, WindowsServerEntry windowsServer, out Item item)
        {
            var service = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => FormatResourceName(ws).Compare(resourceName));

            if (service != null)
            {
                item = new Item();

                if (service.Status == WindowsServiceStatus.Stopped)
                {
                    // Falls back to the configured name when no host name is known. The other
                    // messages in this method always use the configured name.
                    item.Data = new Error { Title = "Action not executed", Message = $"Action stop for Windows Service '{resourceName}' on server '{windowsServer.HostName ?? windowsServer.Name}' was not executed since it was already in the Stopped state" };

                    return false;
                }
                else
                {
                    if (ServerAccount.RunAsNetworkUser(windowsServer.GetAccount(), () => WindowsServices.Stop(service.ServiceName, windowsServer.Address, TimeSpan.FromMinutes(1))))
                    {
                        item.Data = new Error { Title = "Service stopped", Message = $"Service '{resourceName}' on server '{windowsServer.Name}' has been stopped" };

                        return true;
                    }
                    else
                    {
                        item.Data = new Error { Title = "Service not stopped", Message = $"Service '{resourceName}' on server '{windowsServer.Name}' could not be stopped, highlighting the need for further investigation" };

                        return false;
                    }
                }
            }
            else
            {
                throw new Exception($"Windows Service '{resourceName}' could not be found on server '{windowsServer.Name}'");
            }
        }

        /// <summary>
        /// Runs a stop followed by a start, each under the server's account. When the stop fails,
        /// the start is never tried. On a successful stop, the "stopped" message is replaced by the
        /// outcome of the start, so the caller sees only the final step's result.
        /// </summary>
        internal static bool ActionTryRestart(string resourceName, WindowsServerEntry windowsServer, out Item item)
        {
            var service = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => FormatResourceName(ws).Compare(resourceName));

            if (service != null)
            {
                item = new Item();

                if (ServerAccount.RunAsNetworkUser(windowsServer.GetAccount(), () => WindowsServices.Stop(service.ServiceName, windowsServer.Address, TimeSpan.FromMinutes(1))))
                {
                    item.Data = new Error { Title = "Service stopped", Message = $"Service '{resourceName}' on server '{windowsServer.HostName ?? windowsServer.Name}' has been stopped" };

                    if (ServerAccount.RunAsNetworkUser(windowsServer.GetAccount(), () => WindowsServices.Start(service.ServiceName, windowsServer.Address, TimeSpan.FromMinutes(1))))
                    {
                        item.Data = new Error { Title = "Service restarted", Message = $"Service '{resourceName}' on server '{windowsServer.HostName ?? windowsServer.Name}' has been restarted" };

                        return true;
                    }
                    else
                    {
                        item.Data = new Error { Title = "Service not restarted", Message = $"Service '{resourceName}' on server '{windowsServer.HostName ?? windowsServer.Name}' could not be started after it was stopped, highlighting the need for further investigation" };

                        return false;
                    }
                }
                else
                {
                    item.Data = new Error { Title = "Service not stopped", Message = $"Service '{resourceName}' on server '{windowsServer.HostName ?? windowsServer.Name}' could not be stopped, highlighting the need for further investigation" };

                    return false;
                }
            }
            else
            {
                throw new Exception($"Windows Service '{resourceName}' could not be found on server '{windowsServer.HostName ?? windowsServer.Name}'");
            }
        }


        /// <summary>
        /// Maps the numeric code from the edit form to a startup type: -1 or 0 gives Auto, 1 gives
        /// Disabled, 2 gives Manual, and anything else throws. These codes match the option values
        /// built by GetStartupType, where "0" is Automatic, "2" is Manual and "1" is Disabled.
        /// </summary>
        internal static bool ActionTryChangeStartupType(string resourceName, WindowsServerEntry windowsServer, int startupType, out Item item)
        {
            var service = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => FormatResourceName(ws).Compare(resourceName));

            if (service != null)
            {
                item = new Item();

                WindowsServiceStartupType newStartupType;

                if (startupType == -1 || startupType == 0)
                {
                    newStartupType = WindowsServiceStartupType.Automatic;
                }
                else if (startupType == 1)
                {
                    newStartupType = WindowsServiceStartupType.Disabled;
                }
                else if (startupType == 2)
                {
                    newStartupType = WindowsServiceStartupType.Manual;
                }
                else
                {
                    throw new Exception($"Invalid startup type!");
                }

                // Unlike the start and stop actions, this call is not wrapped in RunAsNetworkUser.
                // The account is passed directly to ChangeStartupType.
                if (WindowsServices.ChangeStartupType(service.ServiceName, windowsServer.Address, newStartupType, windowsServer.GetAccount()))
                {
                    item.Data = new Error { Title = "Service have changed startup", Message = $"Service '{resourceName}' on server '{windowsServer.Name}' has now a new startup type" };

                    return true;
                }
                else
                {
                    item.Data = new Error { Title = "Service startup state could not be changed", Message = $"Service startup type for service '{resourceName}' on server '{windowsServer.Name}' could not be changed" };

                    return false;
                }
            }
            else
            {
                throw new Exception($"Windows Service '{resourceName}' could not be found on server '{windowsServer.Name}'");
            }
        }

        /// <summary>
        /// Builds the data for the startup-type form: connection details, the selectable options
        /// with the current one marked, and the current start mode as display text. It throws when
        /// the resource name matches no cached service.
        /// </summary>
        internal static List<Item> StartupType(string resourceName, WindowsServerEntry windowsServer)
        {
            var service = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => FormatResourceName(ws).Compare(resourceName));

            if (service == null)
            {
                throw new Exception($"Windows Service '{resourceName}' could not be found on server '{windowsServer.Name}'");
            }

            var data = new
            {
                Connection = new { Name = windowsServer.Name, Address = windowsServer.Address },
                Settings = new { ServiceName = service.ServiceName, DisplayName = service.DisplayName, Hostname = windowsServer.HostName ?? windowsServer.Name, StartupType = GetStartupType(service) },
                Current = GetStartMode(service)
            };

            return new List<Item>()
            {
                new Item() {Data = data }
            };
        }

        /// <summary>
        /// The option that equals the current type gets the "selected" attribute, so an unrecognised
        /// (null) type selects none. The Value strings are the codes that ActionTryChangeStartupType
        /// accepts.
        /// </summary>
        internal static List<object> GetStartupType(WindowsServiceDetails serviceInformation)
        {
            return new List<object>()
            {
                new { DisplayValue = "Automatic or Automatic (Delayed Start)", Value = "0", Title = string.Empty, Attributes =  serviceInformation.StartupType == WindowsServiceStartupType.Automatic ? "selected" : string.Empty},
                new { DisplayValue = "Manual", Value = "2", Title = string.Empty, Attributes =  serviceInformation.StartupType == WindowsServiceStartupType.Manual ? "selected" : string.Empty},
                new { DisplayValue = "Disabled", Value = "1", Title = string.Empty, Attributes =  serviceInformation.StartupType == WindowsServiceStartupType.Disabled ? "selected" : string.Empty},
            };
        }

        /// <summary>
        /// Gathers everything the details or edit view shows for one service. It makes two live
        /// dependency queries under the server's account, flattens both trees, and computes which
        /// buttons are disabled from the cached status.
        /// </summary>
        internal static List<Item> ActionEditServiceDetails(string resourceName, GroupConfiguration group, WindowsServerEntry windowsServer, bool editAllowed)
        {
            var service = windowsServer?.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => FormatResourceName(ws).Compare(resourceName));

            if (service != null)
            {
                var account = windowsServer.GetAccount();
                // Both dependency lookups are live remote calls, while the status shown for each
                // dependency comes from the cached service list.
                var serviceDependencies = ServerAccount.RunAsNetworkUser(account, () => WindowsServices.GetDependentServices(service.ServiceName, windowsServer.Address));
                var servicesDependingOnThisService = ServerAccount.RunAsNetworkUser(account, () => WindowsServices.GetServicesDependedOn(service.ServiceName, windowsServer.Address));

                var items = new List<Item>();

                // Format the Dependent Services
                var formattedDependencies = GetFormattedListofDependencies(serviceDependencies, 0, windowsServer.WindowsServices.WindowsServiceDetails);
                // Uses the same cached service list, so dependency statuses reflect the last
                // collection, not the moment of the request.
                var formattedDependenceOrOtherReliesOnThisService = GetFormattedListofDependencies(servicesDependingOnThisService, 0, windowsServer.WindowsServices.WindowsServiceDetails);

                var statusIcon = GetStatusIcon(service.Status);
                var status = GetStatus(service.Status);

                items.Add(
                    new Item()
                    {
                        Data = new
                        {
                            ActionName = editAllowed ? "Edit" : "WindowsService_Details",
                            CategoryName = "Windows Service",
                            GroupName = group.Name,
                            GroupDescription = group.Description,
                            MultipleServersInGroup = group.Servers.Count > 1,
                            StatusIcon = statusIcon,
                            ServiceStatus = status,
                            ServiceName = service.ServiceName,
                            DisplayName = service.DisplayName,
                            Description = service.Description,
                            HostName = windowsServer.Name,
                            Address = windowsServer.Address,
                            ServerDescription = windowsServer.Description,
                            LogOn = service.AccountName,
                            Path = service.PathToExecutable,
                            StartMode = GetStartMode(service),
                            DependentServices = formattedDependencies,
                            ServicesDependedOn = formattedDependenceOrOtherReliesOnThisService,
                            StartupType = GetStartupType(service),
                            EditAllowedDisabled = editAllowed ? string.Empty : HTML_ATTRIBUTE_DISABLED,
                            StartButtonDisabled = service.Status == WindowsServiceStatus.Running ? HTML_ATTRIBUTE_DISABLED : string.Empty,
                            StopButtonDisabled = service.Status == WindowsServiceStatus.Stopped ? HTML_ATTRIBUTE_DISABLED : string.Empty,
                            RestartButtonDisabled = service.Status != WindowsServiceStatus.Running ? HTML_ATTRIBUTE_DISABLED : string.Empty,
                            editAllowed = editAllowed,
                            resourceName = resourceName
                        }
                    }
                );

                return items;
            }
            else
            {
                throw new Exception($"Service {resourceName} was not found on server: {windowsServer.Name}");
            }
        }

        /// <summary>
        /// Flattens a dependency tree depth-first into display rows. Each row is followed directly
        /// by its own dependencies, and each level down adds three dashes of indent, so depth 2
        /// gets "------". A null list gives an empty result.
        /// </summary>
        private static List<object> GetFormattedListofDependencies(List<WindowsServiceDependency> windowsServerDependencies,
            int indent, List<WindowsServiceDetails> services)
        {
            if (windowsServerDependencies == null)
            {
                return new List<object>();
            }

            var result = new List<object>();

            // Add the services at the current level
            foreach (var wsd in windowsServerDependencies)
            {
                // Overwrites the dependency's Status in place with the cached status when the
                // service is in the cached list. Otherwise the status the dependency query
                // returned is kept. SingleOrDefault throws if more than one cached entry matches
                // the name.
                var theService = services.SingleOrDefault(s => s.ServiceName.Compare(wsd.ServiceName, true));

                if (theService != null)
                {
                    wsd.Status = theService.Status;
                }

                var statusIcon = GetStatusIcon(wsd.Status);
                var status = GetStatus(wsd.Status);

                result.Add(new { StatusIcon = statusIcon, ServiceStatus = status, DisplayName = wsd.DisplayName, ServiceName = wsd.ServiceName, Indent = new string('-', indent * 3) });

                // Invoke recursively if the service has dependent services
                if (wsd.WindowsServiceDependencies != null && wsd.WindowsServiceDependencies.Count > 0)
                {
                    var dependents = GetFormattedListofDependencies(wsd.WindowsServiceDependencies, indent + 1, services);

                    if (dependents.Count > 0)
                    {
                        result.AddRange(dependents); // Append to resulting list
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only Running and Stopped get their own text. Pending, paused and null statuses all show
        /// as "Unknown".
        /// </summary>
        private static string GetStatus(WindowsServiceStatus? status)
        {
            if (status == WindowsServiceStatus.Running)
            {
                return "Running";
            }
            else if (status == WindowsServiceStatus.Stopped)
            {
                return "Stopped";
            }

            return "Unknown";
        }

        /// <summary>
        /// Returns icon CSS class strings for the view. Any state other than Running or Stopped
        /// shows a spinner, because it is treated as in transition or unknown.
        /// </summary>
        private static string GetStatusIcon(WindowsServiceStatus? status)
        {
            string statusIcon;

            if (status == WindowsServiceStatus.Running)
            {
                statusIcon = "fa-play text-success";
            }
            else if (status == WindowsServiceStatus.Stopped)
            {
                statusIcon = "fa-stop text-danger";
            }
            else
            {
                statusIcon = "fa-spin fa-spinner";
            }

            return statusIcon;
        }

        /// <summary>
        /// Builds display text from the startup type, adding "(Delayed Start)" only for Auto with
        /// DelayedAutoStart set. A null or unrecognised type gives lowercase "unknown", unlike the
        /// capitalised texts above.
        /// </summary>
        private static string GetStartMode(WindowsServiceDetails serviceInformation)
        {
            if (serviceInformation.StartupType.HasValue)
            {
                if (serviceInformation.StartupType.Value == WindowsServiceStartupType.Automatic)
                {
                    if (serviceInformation.DelayedAutoStart)
                    {
                        return "Automatic (Delayed Start)";
                    }
                    return "Automatic";
                }
                else if (serviceInformation.StartupType.Value == WindowsServiceStartupType.Manual)
                {
                    return "Manual";
                }
                else if (serviceInformation.StartupType.Value == WindowsServiceStartupType.Disabled)
                {
                    return "Disabled";
                }
            }

            return "unknown";
        }

        /// <summary>
        /// The one key that ties resources to actions. For example, display name "Print Spooler"
        /// and service name "Spooler" give "Print Spooler &lt;Spooler&gt;". Any change here must
        /// keep reported resource names and action lookups the same.
        /// </summary>
        private static string FormatResourceName(WindowsServiceDetails service) => $"{service.DisplayName} <{service.ServiceName}>";
        /// <summary>
        /// An invalid pattern, or a null input name, makes Regex.IsMatch throw. That is logged as a
        /// warning with the group name and treated as no match, so the service is not excluded.
        /// </summary>
        private static bool IsMatchRegularExpression(string serviceName, string filterRegEx, string filterName, GroupConfiguration windowsServer)
        {
            try
            {
                return Regex.IsMatch(serviceName, filterRegEx);
            }
            catch (Exception ex)
            {
                log.Warn(string.Format("Invalid Regular Expression for Windows Service filter ({1}) for server {0}.\r\n{2}", windowsServer.Name, filterName, ex.Message), ex);
                return false;
            }
        }
    }
}
