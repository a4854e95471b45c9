/*
 * Turns Windows service data from a monitored server into service details and status-coded
 * resources, and runs start, stop, restart and startup-type changes on those services. A query
 * task's dynamic rows go through MapServices into Service objects, then FilterAndMapServices
 * applies the group's exclusion rules and builds WindowsServiceDetails. ConvertToResources later
 * reads those details from the WindowsServerEntry and gives each service a status code and log
 * text. The action and view methods find a service again by the "DisplayName <ServiceName>" text
 * that FormatResourceName builds, so resource names must keep that exact form. The option values
 * from GetStartupType and the numeric codes in ActionTryChangeStartupType must stay in step.
 */
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Windows.Services;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Windows.Services;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Stateless apart from the shared logger and the start timeout, so any method can be called on
    /// its own once a WindowsServerEntry holds service details.
    /// </summary>
    internal static class WindowsServicesHelper
    {
        private static readonly ILog log = LogManager.GetLogger("WindowsServicesHelper");
        /// <summary>
        /// Only ActionTryStart uses this field; the stop and restart paths pass their own
        /// one-minute TimeSpan, so changing it alters only the start timeout.
        /// </summary>
        private static readonly TimeSpan _serviceActionTimeout = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Used as the value of template fields that switch a control off; an empty string leaves
        /// the control enabled.
        /// </summary>
        private const string HTML_ATTRIBUTE_DISABLED = "disabled";
        /// <summary>
        /// Builds the five actions offered for a service resource. Every action gets the same
        /// defaultFields reference, so a change to that list after this call shows up in all five
        /// actions.
        /// </summary>
        internal static List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> GetActions(List<Field> defaultFields)
        {
            // Add actions for this resource.
            return new List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>()
            {
                new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("9E680A2B-2367-43B3-9BD5-823025B6BE3B"),  // Hard coded constant, request from Support Team to change id.
                    Name = "Start",
                    DisplayName = "Start",
                    Description = "Send a start command to the Windows Service",
                    Method = "POST",
                    Fields = defaultFields,
                },
                new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("CD096F23-7A6E-4888-A5D8-5710482DDCF4"), // Hard coded constant, request from Support Team to change id.
                    Name = "Stop",
                    DisplayName = "Stop",
                    Description = "Send a stop command to the Windows Service",
                    Method = "POST",
                    Fields = defaultFields,
                },

                new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("0887FD4A-8BB8-422B-AF9C-11D04F57C450"), // Hard coded constant, request from Support Team to change id.
                    Name = "Restart",
                    DisplayName = "Restart",
                    Description = "Restarts the Windows Service",
                    Method = "POST",
                    Fields = defaultFields,
                },


                new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("9DD9785E-1D57-4573-A8E8-B7537E3D90DA"), // Hard coded constant, request from Support Team to change id.
                    Name = "WindowsService_Details",
                    DisplayName = "Details",
                    Description = "Show details for the Windows Service",
                    Method = "GET",
                    Fields = defaultFields
                },
                new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                {
                    ActionId = Guid.Parse("230CEFE4-A7DF-44C1-A0C4-C37E7A882FFC"), // Hard coded constant, request from Support Team to change id.
                    Name = "Edit",
                    DisplayName = "Edit",
                    Description = "Edit Windows Service",
                    Method = "GET",
                    Fields = defaultFields
                }
            };
        }

        /// <summary>
        /// Needs an exact, case-sensitive match on the state text, spaces included. For example
        /// "Start Pending" gives StartPending, but "running" or null gives null, which
        /// ConvertToResources reports as an Error status.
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
        /// Only "Auto", "Manual" and "Disabled" are recognised. Any other text, or null, gives
        /// null, and ConvertToResources then drops the service unless IncludeManual is set.
        /// </summary>
        private static WindowsServiceStartupType? GetWindowsServiceStartupType(string startMode)
        {
            switch (startMode)
            {
                case "Auto":
                    return WindowsServiceStartupType.Auto;

                case "Manual":
                    return WindowsServiceStartupType.Manual;

                case "Disabled":
                    return WindowsServiceStartupType.Disabled;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Never lets a failure escape: a timeout, a faulted task or an error while mapping all
        /// come back as a WindowsServiceDetail whose Exception is set and whose service list is
        /// left unset. The wait budget comes from WorkerItemsHelper based on startTime, and the
        /// elapsedTime it reports goes into the timeout log.
        /// </summary>
        internal static WindowsServiceDetail GetWindowsServices(Task<IEnumerable<dynamic>> servicesTask, GroupConfiguration group, WindowsServerEntry windowsServer, DateTime startTime)
        {
            WindowsServiceDetail retVal = new WindowsServiceDetail();

            try
            {
                int taskWaitTimeoutMilliseconds = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime, out string taskWaitTimeoutString, out int elapsedTime);

                // Wait returns false on timeout but does not cancel the task, which can keep
                // running in the background; its result is simply not used.
                if (!servicesTask.Wait(taskWaitTimeoutMilliseconds))
                {
                    string errorMessage = $"Timeout Error. Cannot retrieve Windows services for configured server: {windowsServer.Name} ({windowsServer.Address}). Task did not complete within the allotted time. One or more resources are taking too long to respond, elapsed time in 'ms' is {elapsedTime}";
                    log.Error(errorMessage);

                    // This is System.TimeoutException. It differs from the
                    // System.ServiceProcess.TimeoutException that ActionTryStart catches.
                    return new WindowsServiceDetail()
                    {
                        Exception = new System.TimeoutException(taskWaitTimeoutString)
                    };
                }

                // Check if the task faulted
                if (servicesTask.Exception != null)
                {
                    // Rethrowing hands the AggregateException to the catch below, which stores it
                    // in the returned detail.
                    throw servicesTask.Exception;
                }

                // Rows that cannot be mapped are skipped, so this list can be shorter than the raw
                // result.
                List<Service> services = MapServices(servicesTask.Result);

                retVal.WindowsServiceDetails = FilterAndMapServices(services, group, windowsServer);

                // Write debug.
                LogDebug($"Added {retVal.WindowsServiceDetails.Count} Windows Services to the result for server '{windowsServer.Name}'");
            }
            catch (Exception e)
            {
                // A new object replaces retVal so that a partly filled service list is not
                // returned together with the exception.
                log.Error($"Cannot retrieve windows services for server: {windowsServer.Name}", e);
                retVal = new WindowsServiceDetail()
                {
                    Exception = e
                };
            }

            return retVal;
        }

        /// <summary>
        /// Keeps the input order. State and start-mode text are turned into nullable enums here, so
        /// unrecognised values become null and are not rejected.
        /// </summary>
        private static List<WindowsServiceDetails> FilterAndMapServices(List<Service> services, GroupConfiguration group, WindowsServerEntry windowsServer)
        {
            List<WindowsServiceDetails> retVal = new List<WindowsServiceDetails>();
            LogDebug($"Refreshed list of Windows Services on server '{windowsServer.Name}', found {services.Count}");

            foreach (var service in services)
            {
                if (!ShouldIncludeService(service, group))
                {
                    continue;
                }

                retVal.Add(new WindowsServiceDetails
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

            return retVal;
        }

        /// <summary>
        /// Windows Service Filtering: Evaluates whether a service should be included.
        /// </summary>
        private static bool ShouldIncludeService(Service service, GroupConfiguration group)
        {
            // Hard-coded exclusion of common Windows services (if enabled).
            if (group.WindowsServicesOptions.ExcludeCommonWindowsServices &&
                IsMatchRegularExpression(service.DisplayName, "(Sync\\sHost|CDPUserSvc)_([0-9a-fA-F]*)", "Exclude Common Windows Services", group))
            {
                // The pattern is not anchored and is case-sensitive. A display name such as
                // "CDPUserSvc_1a2b" or "Sync Host_ff01" matches and is left out, while
                // "cdpusersvc_1a2b" does not match.
                return false;
            }

            // No filters configured: include all others.
            if (group.WindowsServicesOptions.WindowsServiceFilters == null ||
                group.WindowsServicesOptions.WindowsServiceFilters.Count == 0)
            {
                // With no filters configured, every service that survived the common-service check
                // is kept.
                return true;
            }

            // If at least one filter matches => exclude.
            return !MatchesAnyFilter(service, group.WindowsServicesOptions.WindowsServiceFilters, group);
        }

        /// <summary>
        /// Determines whether the given service matches any of the configured filters.
        /// </summary>
        private static bool MatchesAnyFilter(Service service, List<WindowsServiceFilter> filters, GroupConfiguration group)
        {
            // Filters work as an exclusion list, and one match on either the service name or the
            // display name is enough. Blank patterns are skipped. Matching is unanchored and
            // case-sensitive, so a filter "SQL" matches "MSSQLSERVER" but "sql" does not.
            foreach (var filter in filters)
            {
                if (!string.IsNullOrWhiteSpace(filter.ServiceNameFilter) &&
                    IsMatchRegularExpression(service.Name, filter.ServiceNameFilter, "Service Name Filter", group))
                {
                    return true;
                }

                if (!string.IsNullOrWhiteSpace(filter.DisplayNameFilter) &&
                    IsMatchRegularExpression(service.DisplayName, filter.DisplayNameFilter, "Service Display Name Filter", group))
                {
                    return true;
                }

            }
            // Reached only when no filter matched, so ShouldIncludeService keeps the service.
            return false;
        }


        /// <summary>
        /// Logs a debug message only when DebugFlag.DebugMode is enabled.
        /// </summary>
        private static void LogDebug(string msg)
        {
            // Adds a second gate on top of the log4net level, so debug lines appear only when both
            // allow them.
            if (DebugFlag.DebugMode)
            {
                log.Debug(msg);
            }
        }


        /// <summary>
        /// Copies each dynamic row's properties into a Service. A bad row is logged and skipped, so
        /// one faulty entry never stops the others from being mapped. A null sequence gives an
        /// empty list.
        /// </summary>
        internal static List<Service> MapServices(IEnumerable<dynamic> services)
        {
            var results = new List<Service>();

            if (services == null)
            {
                log.Error("Windows services enumeration returned null; no services to map.");
                return results;
            }

            foreach (var raw in services)
            {
                // A null row is skipped with a warning and is not counted as an error.
                if (raw == null)
                {
                    log.Warn("Encountered null entry while mapping Windows services; skipping item.");
                    continue;
                }

                try
                {
                    dynamic ds = raw;

                    var service = new Service
                    {
                        Name = Convert.ToString(ds?.Name),
                        Description = Convert.ToString(ds?.Description),
                        DisplayName = Convert.ToString(ds?.DisplayName),
                        StartMode = Convert.ToString(ds?.StartMode),
                        PathName = Convert.ToString(ds?.PathName),
                        StartName = Convert.ToString(ds?.StartName),
                        State = Convert.ToString(ds?.State)
                    };

                    // Attempt to read DelayedAutoStart when present (optional per OS version/provider).
                    try
                    {
                        // Accessing a missing property on dynamic will throw a Microsoft.CSharp.RuntimeBinder.RuntimeBinderException.
                        if (ds != null)
                        {
                            // Any failure in this inner block leaves DelayedAutoStart at its
                            // default and still adds the service. A failure in the initializer
                            // above drops the whole row instead.
                            service.DelayedAutoStart = ds.DelayedAutoStart;
                        }
                    }
                    catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
                    {
                        // Not available; keep default value for service.DelayedAutoStart.
                        if (DebugFlag.DebugMode)
                        {
                            log.Debug("DelayedAutoStart property unavailable for Windows service entry; continuing without it.", ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other unexpected error while reading DelayedAutoStart should be logged, but not fatal.
                        if (DebugFlag.DebugMode)
                        {
                            log.Debug("Unexpected error while reading DelayedAutoStart for Windows service entry; continuing without it.", ex);
                        }
                    }

                    // Reached only when every required property was read, so each added Service
                    // has all of its string fields set from the row.
                    results.Add(service);
                }
                catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
                {
                    // Missing required properties (e.g., Name/State) on the dynamic object from the provider.
                    log.Error("Failed to map Windows service because a required WMI property was missing.", ex);
                }
                catch (Exception ex)
                {
                    // Fallback for any other unexpected error while mapping a single service entry.
                    log.Error("Unexpected error while mapping Windows service entry.", ex);
                }
            }

            return results;
        }

        /// <summary>
        /// Loads services straight from the library for an address and returns them unfiltered,
        /// without the group exclusions or the timeout that the task-based overload applies. Any
        /// exception is stored in Exception and not thrown.
        /// </summary>
        internal static WindowsServiceDetail GetWindowsServices(string address)
        {
            var retVal = new WindowsServiceDetail();

            try
            {
                retVal.WindowsServiceDetails = WindowsServices.GetAll(address);
            }
            catch (Exception ex)
            {
                retVal.Exception = ex;
            }

            return retVal;
        }

        /// <summary>
        /// Makes one resource per service that passes the startup-type settings, or a single
        /// "Services" resource when retrieval failed. Note that an unknown (null) startup type is
        /// governed by IncludeManual. For example, with IncludeDisabled true and IncludeManual
        /// false, a Disabled service is kept but a Manual or unknown one is skipped.
        /// </summary>
        internal static IList<Gallerel.Libraries.Contracts.DataContracts.Resource> ConvertToResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
        {
            List<Gallerel.Libraries.Contracts.DataContracts.Resource> resources = new List<Gallerel.Libraries.Contracts.DataContracts.Resource>();

            if (!windowsServer.WindowsServices.HasException)
            {
                foreach (WindowsServiceDetails winService in windowsServer.WindowsServices.WindowsServiceDetails)
                {
                    // Check user configuration for Windows Services that should exclude/include disabled services.
                    if (!group.WindowsServicesOptions.IncludeDisabled && winService.StartupType == WindowsServiceStartupType.Disabled)
                        continue;

                    // Check user configuration for Windows Services that should include services with Manual startup.
                    if (!group.WindowsServicesOptions.IncludeManual && winService.StartupType == WindowsServiceStartupType.Manual)
                        continue;

                    // Check user configuration for Windows Services that should exclude services for unknown startup.
                    if (!group.WindowsServicesOptions.IncludeManual && !winService.StartupType.HasValue)
                        continue;

                    // RequiresAttention is only a starting value: every branch below sets
                    // StatusCode again. A null StartupType prints as an empty string in the
                    // description.
                    var resource = new Gallerel.Libraries.Contracts.DataContracts.Resource()
                    {
                        Name = FormatResourceName(winService),
                        CategoryId = WindowsServerCategories.WindowsService,
                        ApplicationId = windowsServer.ApplicationId,
                        StatusCode = ResourceStatusCode.RequiresAttention,
                        Description = string.Format("Startup type: {0}\r\nDescription: {1}", winService.StartupType, winService.Description)
                    };

                    // A null status means the state text was not one of the recognised values in
                    // GetWindowsServiceStatus.
                    if (!winService.Status.HasValue)
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = string.Format("Service status could not be determined. [{0}]", winService.StartupType);
                    }
                    else
                    {
                        switch (winService.Status.Value)
                        {
                            // A stopped Auto service gives a Warning. Manual, Disabled or unknown
                            // startup gives an Error, so a stopped Manual service shows as Error
                            // when IncludeManual lets it through.
                            case WindowsServiceStatus.Stopped:
                                if (winService.StartupType == WindowsServiceStartupType.Auto)
                                {
                                    resource.StatusCode = ResourceStatusCode.Warning;
                                    resource.LogText = string.Format("Service is stopped. This may be expected for Trigger Start services. [{0}]", winService.StartupType);
                                }
                                else
                                {
                                    resource.StatusCode = ResourceStatusCode.Error;
                                    resource.LogText = string.Format("Service is stopped. [{0}]", winService.StartupType);
                                }
                                break;

                            case WindowsServiceStatus.Running:
                                resource.StatusCode = ResourceStatusCode.Ok;
                                resource.LogText = String.Empty;
                                break;

                            // Covers the pending and paused states. The enum name is printed, so a
                            // StartPending service under Auto logs "Service is 'StartPending'.
                            // [Auto]".
                            default:
                                resource.StatusCode = ResourceStatusCode.Warning;
                                resource.LogText = string.Format("Service is '{0}'. [{1}]", winService.Status, winService.StartupType);
                                break;
                        }                           
                    }

                    // Runs after the status and log text are chosen, and is given the caller's
                    // generalError flag.
                    PerformanceHelper.SetGeneralError(generalError, resource);

                    resources.Add(resource);
                }
            }
            else
            {
                // Stands in for the whole list when the fetch failed, with the stored exception's
                // message in the log text.
                var resource = new Gallerel.Libraries.Contracts.DataContracts.Resource()
                {
                    Name = "Services",
                    ApplicationId = windowsServer.ApplicationId,
                    CategoryId = WindowsServerCategories.WindowsService,
                    StatusCode = ResourceStatusCode.RequiresAttention,
                    LogText = "Cannot retrieve Windows Services. Exception " + windowsServer.WindowsServices.Exception.Message
                };

                PerformanceHelper.SetGeneralError(generalError, resource);

                resources.Add(resource);
            }

            return resources;
        }

        /// <summary>
        /// Finds the service by resource name in the cached details on windowsServer, not by a
        /// fresh query. Only a service-process timeout is caught and turned into a false result;
        /// other exceptions from the start call go to the caller. Unlike ActionTryStop, it does not
        /// check the cached status first.
        /// </summary>
        internal static bool ActionTryStart(string resourceName, WindowsServerEntry windowsServer, out Item item)
        {
            // Compares against FormatResourceName output, so the resourceName given must be the
            // "DisplayName <ServiceName>" form that ConvertToResources produced.
            WindowsServiceDetails winService = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => Strings.Compare(FormatResourceName(ws), resourceName));

            if (winService != null)
            {
                item = new Item();

                try
                {
                    // Try to start Windows Service.
                    if (WindowsServices.Start(winService.ServiceName, windowsServer.Address, _serviceActionTimeout))
                    {
                        // Success and failure both travel as an Error object; only the Title and
                        // Message tell them apart, together with the return value.
                        item.Data = new Error { Title = "Service started", Message = "Service '" + resourceName + "' on server '" + windowsServer.Name + "' has been started" };
                        return true;
                    }
                    else
                    {
                        // Reached when the start call returns false without throwing.
                        item.Data = new Error { Title = "Service was not started", Message = "Service '" + resourceName + "' on server '" + windowsServer.Name + "' could not be started, highlighting the need for further investigation" };
                        return false;
                    }
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // Catch Timeout exception.
                    item.Data = new Error
                    {
                        Title = "Service was not started",
                        Message = "Service '" + resourceName + "' on server '" + windowsServer.Name + "' was not be started within time of " + _serviceActionTimeout.ToReadableString()                       
                    };
                    return false;
                }
            }
            else
            {
                // Thrown before item is assigned. This is allowed because the method exits by
                // exception, so callers get no item for an unknown service.
                throw new Exception("Windows Service '" + resourceName + "' could not be found on server '" + windowsServer.Name + "'");
            }
        }

        /// <summary>
        /// When the cached status is already Stopped, it returns false without contacting the
        /// server. Otherwise it asks the server to stop the service within one minute, and any
        /// exception from that call goes to the caller.
        /// </summary>
        internal static bool ActionTryStop(string resourceName, WindowsServerEntry windowsServer, out Item item)
        {
            var serviceName = resourceName;

            WindowsServiceDetails winService = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => Strings.Compare(FormatResourceName(ws), resourceName));

            if (winService != null)
            {
                item = new Item();

                // Uses the cached status, so a service that was stopped after the last refresh is
                // still sent a stop command.
                if (winService.Status == WindowsServiceStatus.Stopped)
                {
                    // Service is already stopped.
                    item.Data = new Error { Title = "Action not executed", Message = "Action stop for Windows Service '" + serviceName + "' on server '" + (windowsServer.HostName ?? windowsServer.Name) + "' was not executed since it was already in the Stopped state" };
                    return false;
                }
                else
                {
                    // Try to stop Windows Service.
                    if (WindowsServices.Stop(winService.ServiceName, windowsServer.Address, TimeSpan.FromMinutes(1)))
                    {
                        // Reports success when the stop call returns true.
                        item.Data = new Error { Title = "Service stopped", Message = "Service '" + resourceName + "' on server '" + windowsServer.Name + "' has been stopped" };
                        return true;
                    }
                    else
                    {
                        // Reached when the stop call returns false without throwing.
                        item.Data = new Error { Title = "Service not stopped", Message = "Service '" + resourceName + "' on server '" + windowsServer.Name + "' could not be stopped, highlighting the need for further investigation" };
                        return false;
                    }
                }
            }
            else
            {
                // Thrown without assigning item, the same as in ActionTryStart.
                throw new Exception("Windows Service '" + resourceName + "' could not be found on server '" + windowsServer.Name + "'");
            }
        }

        /// <summary>
        /// A start is attempted only after a successful stop. If the stop succeeds but the start
        /// fails, the service stays stopped and the item says so. Exceptions from either call are
        /// not caught here.
        /// </summary>
        internal static bool ActionTryRestart(string resourceName, WindowsServerEntry windowsServer, out Item item)
        {
            WindowsServiceDetails winService = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => Strings.Compare(FormatResourceName(ws), resourceName));

            if (winService != null)
            {
                item = new Item();

                // Try to stop services.
                if (WindowsServices.Stop(winService.ServiceName, windowsServer.Address, TimeSpan.FromMinutes(1)))
                {
                    // Only an interim message: both branches below replace item.Data before
                    // returning.
                    item.Data = new Error { Title = "Service stopped", Message = "Service '" + resourceName + "' on server '" + (windowsServer.HostName ?? windowsServer.Name) + "' has been stopped" };

                    // Then start services.
                    if (WindowsServices.Start(winService.ServiceName, windowsServer.Address, TimeSpan.FromMinutes(1)))
                    {
                        item.Data = new Error { Title = "Service restarted", Message = "Service '" + resourceName + "' on server '" + (windowsServer.HostName ?? windowsServer.Name) + "' has been restarted" };
                        return true;
                    }
                    else
                    {
                        // The service was stopped by this call but did not come back up.
                        item.Data = new Error { Title = "Service not restarted", Message = "Service '" + resourceName + "' on server '" + (windowsServer.HostName ?? windowsServer.Name) + "' could not be started after it was stopped, highlighting the need for further investigation" };
                        return false;
                    }
                }
                else
                {
                    // The start is not attempted, so the service keeps whatever state the failed
                    // stop left it in.
                    item.Data = new Error { Title = "Service not stopped", Message = "Service '" + resourceName + "' on server '" + (windowsServer.HostName ?? windowsServer.Name) + "' could not be stopped, highlighting the need for further investigation" };
                    return false;
                }
            }
            else
            {
                throw new Exception("Windows Service '" + resourceName + "' could not be found on server '" + (windowsServer.HostName ?? windowsServer.Name) + "'");
            }
        }

        /// <summary>
        /// Turns a numeric code into a startup type and applies it on the server; an unknown
        /// resource name throws. Auto does not tell delayed from non-delayed start, so this path
        /// cannot choose delayed start.
        /// </summary>
        internal static bool ActionTryChangeStartupType(string resourceName, WindowsServerEntry windowsServer, int startupType, out Item item)
        {
            WindowsServiceDetails winService = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => Strings.Compare(FormatResourceName(ws), resourceName));

            if (winService != null)
            {
                item = new Item();

                WindowsServiceStartupType startType;

                // -1 = not supported, 0 = Automatic, 1 = Disabled, 2 = manual.
                switch (startupType)
                {
                    // -1 falls back to Auto, the same as 0.
                    case (-1):
                        startType = WindowsServiceStartupType.Auto;
                        break;

                    case 0:
                        startType = WindowsServiceStartupType.Auto;
                        break;

                    case 1:
                        startType = WindowsServiceStartupType.Disabled;
                        break;

                    case 2:
                        startType = WindowsServiceStartupType.Manual;
                        break;

                    default:
                        // Thrown after item has been assigned; any code outside -1 to 2, such as
                        // 3, ends here before the server is contacted.
                        throw new Exception("Invalid startup type!");
                }

                // Set new startup type!
                if (WindowsServices.ChangeStartupType(winService.ServiceName, windowsServer.Address, startType))
                {
                    // Reports success when ChangeStartupType returns true.
                    item.Data = new Error { Title = "Service have changed startup", Message = "Service '" + resourceName + "' on server '" + windowsServer.Name + "' has now a new startup type" };
                    return true;
                }
                else
                {
                    // Reached when ChangeStartupType returns false without throwing.
                    item.Data = new Error { Title = "Service startup state could not be changed", Message = "Service startup type for service '" + resourceName + "' on server '" + windowsServer.Name + "' could not be changed" };
                    return false;
                }
            }
            else
            {
                throw new Exception("Windows Service '" + resourceName + "' could not be found on server '" + windowsServer.Name + "'");
            }
        }

        /// <summary>
        /// Returns a single item with the data for the startup-type form. An unknown resource name
        /// throws before any data is built.
        /// </summary>
        internal static List<Item> StartupType(string resourceName, WindowsServerEntry windowsServer)
        {
            var items = new List<Item>();

            WindowsServiceDetails winService = windowsServer.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => Strings.Compare(FormatResourceName(ws), resourceName));

            if (winService == null)
            {
                throw new Exception("Windows Service '" + resourceName + "' could not be found on server '" + windowsServer.Name + "'");
            }

            // The anonymous property names become the field names in the item data, so renaming
            // one changes the shape that consumers receive.
            dynamic data = new
            {
                WindowsServer = new
                {
                    windowsServer.Name,
                    windowsServer.Address,
                },

                WindowsService = new
                {
                    winService.ServiceName,
                    winService.DisplayName,
                    WindowsServerName = windowsServer.HostName ?? windowsServer.Name,
                    StartupTypes = GetStartupType(winService),
                },

                StartMode = GetStartMode(winService)
            };

            items.Add(new Item() { Data = data });

            return items;
        }

        /// <summary>
        /// An unrecognised (null) startup type selects no option. Option values must stay in step
        /// with the codes in ActionTryChangeStartupType.
        /// </summary>
        internal static List<object> GetStartupType(WindowsServiceDetails serviceInformation)
        {
            // Options are listed as Automatic, Manual, Disabled, which is not the order of their
            // codes. For Manual only the second option gets "selected" and the others get an empty
            // string.
            return new List<object>
            {
                new
                {
                    // One option covers both plain and delayed automatic start, because both are
                    // stored as Auto and code 0 maps back to Auto.
                    DisplayName = "Automatic or Automatic (Delayed Start)",
                    Value = "0",
                    Description = "",
                    Selected = serviceInformation.StartupType == WindowsServiceStartupType.Auto ? "selected" : ""
                },
                new
                {
                    DisplayName = "Manual",
                    Value = "2",
                    Description = "",
                    Selected = serviceInformation.StartupType == WindowsServiceStartupType.Manual ? "selected" : ""
                },
                new
                {
                    DisplayName = "Disabled",
                    Value = "1",
                    Description = "",
                    Selected = serviceInformation.StartupType == WindowsServiceStartupType.Disabled ? "selected" : ""
                }
            };
        }

        /// <summary>
        /// Builds the detail view for one service, including two lookups on the server for the
        /// services it depends on and the services that depend on it. The disable flags follow the
        /// cached status: StartPending leaves Start and Stop enabled and disables Restart, while
        /// Running disables Start and Restart stays enabled.
        /// </summary>
        internal static List<Item> ActionEditServiceDetails(string resourceName, GroupConfiguration group, WindowsServerEntry windowsServer, bool editAllowed)
        {
            // The null-conditional applies only to windowsServer; its WindowsServices and
            // WindowsServiceDetails are dereferenced directly.
            WindowsServiceDetails winService = windowsServer?.WindowsServices.WindowsServiceDetails.FirstOrDefault(ws => Strings.Compare(FormatResourceName(ws), resourceName));

            if (winService != null)
            {
                List<WindowsServiceDependency> dependentServices = Gallerel.Libraries.Common.Windows.Services.WindowsServices.GetDependentServices(winService.ServiceName, windowsServer.Address);
                List<WindowsServiceDependency> servicesDependency = Gallerel.Libraries.Common.Windows.Services.WindowsServices.GetServicesDependedOn(winService.ServiceName, windowsServer.Address);

                var items = new List<Item>();

                // Both trees start at indent 0, and cached statuses from the server's service list
                // are merged into them.
                List<object> dependentServicesList = GetFormattedListofDependencies(dependentServices, 0, windowsServer.WindowsServices.WindowsServiceDetails);
                List<object> servicesDependencyList = GetFormattedListofDependencies(servicesDependency, 0, windowsServer.WindowsServices.WindowsServiceDetails);

                // Unknown, pending and paused states all show the same spinner icon and the label
                // "Unknown".
                var statusIcon = GetStatusIcon(winService.Status);
                var status = GetStatus(winService.Status);

                items.Add(new Item()
                {
                    Data = new
                    {
                        Button = editAllowed ? "Edit" : "WindowsService_Details",
                        ServerGroup = "Windows Service",
                        ServerGroupName = group.Name,
                        ServerGroupDescription = group.Description,
                        ServerGroupHasMultiple = group.Servers.Count > 1,
                        StatusIcon = statusIcon,
                        Status = status,
                        ServiceName = winService.ServiceName,
                        DisplayName = winService.DisplayName,
                        Description = winService.Description,
                        Server = windowsServer.Name,
                        ServerAddress = windowsServer.Address,
                        ServerDescription = windowsServer.Description,
                        ServiceLogonAs = winService.AccountName,
                        PathToExecutable = winService.PathToExecutable,
                        StartMode = GetStartMode(winService),
                        DependentServices = dependentServicesList,
                        ServicesDependency = servicesDependencyList,
                        StartupTypes = GetStartupType(winService),
                        EditAllowed = editAllowed ? string.Empty : HTML_ATTRIBUTE_DISABLED,
                        DisableStart = winService.Status == WindowsServiceStatus.Running ? HTML_ATTRIBUTE_DISABLED : string.Empty,
                        DisableStop = winService.Status == WindowsServiceStatus.Stopped ? HTML_ATTRIBUTE_DISABLED : string.Empty,
                        DisableRestart = winService.Status != WindowsServiceStatus.Running ? HTML_ATTRIBUTE_DISABLED : string.Empty,
                        ShowButtons = editAllowed,
                        Resource = resourceName
                    }
                });

                return items;
            }
            else
            {
                throw new Exception("Service " + resourceName + " was not found on server: " + windowsServer.Name);
            }
        }


        /// <summary>
        /// Flattens a dependency tree depth-first, so each child follows its parent and carries 3
        /// dashes per level (level 2 gives "------"). Where a cached service has the same name,
        /// ignoring case, its status overwrites wsd.Status on the passed-in objects.
        /// SingleOrDefault throws InvalidOperationException if two cached entries share that name.
        /// </summary>
        private static List<object> GetFormattedListofDependencies(List<WindowsServiceDependency> windowsServerDependencies, int indent, List<WindowsServiceDetails> services)
        {
            if (windowsServerDependencies == null)
                return new List<object>();

            var formattedList = new List<object>();

            foreach (var wsd in windowsServerDependencies)
            {
                var service = services.SingleOrDefault(s => Strings.Compare(s.ServiceName, wsd.ServiceName, ignoreCase: true));

                if (service != null)
                    wsd.Status = service.Status;

                var statusIcon = GetStatusIcon(wsd.Status);
                var status = GetStatus(wsd.Status);

                formattedList.Add(new
                {
                    StatusIcon = statusIcon,
                    Status = status,
                    DisplayName = wsd.DisplayName,
                    ServiceName = wsd.ServiceName,
                    Indent = new string('-', indent * 3),
                });

                // Children are added only when the recursive call returns entries, so an empty
                // sub-list adds nothing.
                if (wsd.WindowsServiceDependencies != null && wsd.WindowsServiceDependencies.Count > 0)
                {
                    var list = GetFormattedListofDependencies(wsd.WindowsServiceDependencies, indent + 1, services);

                    if (list.Count > 0)
                    {
                        formattedList.AddRange(list);
                    }
                }
            }
            return formattedList;
        }

        /// <summary>
        /// Only Running and Stopped have their own labels; pending, paused and null all read
        /// "Unknown".
        /// </summary>
        private static string GetStatus(WindowsServiceStatus? status)
        {
            if (status == WindowsServiceStatus.Running)
                return "Running";

            if (status == WindowsServiceStatus.Stopped)
                return "Stopped";

            return "Unknown";
        }

        /// <summary>
        /// Returns CSS class strings: play for Running, stop for Stopped, and a spinning icon for
        /// every other state, including null.
        /// </summary>
        private static string GetStatusIcon(WindowsServiceStatus? status)
        {
            if (status == WindowsServiceStatus.Running)
                return "fa-play text-success";

            if (status == WindowsServiceStatus.Stopped)
                return "fa-stop text-danger";

            return "fa-spin fa-spinner";
        }

        /// <summary>
        /// Auto with DelayedAutoStart true gives "Automatic (Delayed Start)". A null startup type
        /// gives lowercase "unknown", unlike the capitalised labels.
        /// </summary>
        private static string GetStartMode(WindowsServiceDetails serviceInformation)
        {
            if (serviceInformation.StartupType.HasValue)
            {
                if (serviceInformation.StartupType.Value == WindowsServiceStartupType.Auto)
                {
                    if (serviceInformation.DelayedAutoStart)
                        return "Automatic (Delayed Start)";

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
        /// For display name "Print Spooler" and service name "Spooler" this gives "Print Spooler
        /// &lt;Spooler&gt;". This text is the resource name, and every action lookup compares
        /// against it.
        /// </summary>
        private static string FormatResourceName(WindowsServiceDetails service)
        {
            return service.DisplayName + " <" + service.ServiceName + ">";
        }

        /// <summary>
        /// Convenience method to check if a regular expression (containing Windows Service name) is valid.
        /// </summary>
        private static bool IsMatchRegularExpression(string serviceName, string filterRegEx, string filterName, GroupConfiguration windowsServer)
        {
            try
            {
                // An invalid pattern throws ArgumentException and a null input throws
                // ArgumentNullException. Both are caught, logged with the group's Name and treated
                // as no match, so a bad filter never excludes a service. The warning repeats for
                // each service checked.
                return Regex.IsMatch(serviceName, filterRegEx);
            }
            catch (Exception e)
            {
                log.Warn(string.Format("Invalid Regular Expression for Windows Service filter ({0}) for server {1}.\r\n{2}", filterName, windowsServer.Name, e.Message), e);
                return false;
            }
        }
    }
}
