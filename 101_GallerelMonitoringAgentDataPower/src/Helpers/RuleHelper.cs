/*
 * Turns DataPower monitoring data stored in the agent database into Resource status entries and
 * builds the paged notification list view. The Convert methods read rows through data access
 * classes bound to the settings' connection string, build a Resource for each checked item and
 * then grade it. For every Resource built, connectionError gives UNEVALUATED before any data is
 * judged. Memory, disk and CPU also give UNEVALUATED when no row is found, and otherwise inline
 * checks or the static Evaluate methods choose OK, WARNING or ERROR with a log text.
 * ActionListNotifications reuses the notification count query for paging, and CreateRow grades
 * each listed notification by its age against the rule's spans.
 */
using log4net;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Contracts.DataContracts;

using Gallerel.MonitoringAgent.DataPower.DAL.Data;

using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.ViewModels;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Resource = Gallerel.Libraries.Contracts.DataContracts.Resource;

namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
    public class RuleHelper
    {
        /// <summary>
        /// One static logger is shared by all instances. It records enum values that lack a
        /// DescriptionAttribute and object status rows that have no name.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (RuleHelper)");

        /// <summary>
        /// Multiplier applied to fixed free-memory limits in EvaluateFreeMemory before they are
        /// compared with FreeMemory; a limit of 100, for example, becomes 102400.
        /// </summary>
        public const double Kilobyte = 1024;
        public const double Megabyte = 1048576;

        /// <summary>
        /// Both data access objects are created once in the constructor and reused by every call
        /// that counts or lists notifications or reads object status.
        /// </summary>
        private readonly LogNotificationsDataAccess logNotificationsDataAccess;
        private readonly ObjectStatusDataAccess objectStatusDataAccess;
        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        /// Stores the settings and builds the notification and object status data access from
        /// MonitorAgentConnectionString. The other data access classes are created per call from
        /// the same string.
        /// </summary>
        public RuleHelper(ref ExtendedServiceSettings settings)
        {
            _settings = settings;
            logNotificationsDataAccess = new LogNotificationsDataAccess(_settings.MonitorAgentConnectionString);
            objectStatusDataAccess = new ObjectStatusDataAccess(_settings.MonitorAgentConnectionString);
        }

        /// <summary>
        /// Warning and error are tested independently with two count queries, each counting
        /// notifications that match the rule since now minus that level's time span. The error test
        /// runs second, so it overwrites a warning. Example: WarningLimit 5 over 1 hour and
        /// ErrorLimit 20 over 1 day, with 6 matches in the hour and 15 in the day, gives WARNING.
        /// Both limits are exclusive, so a count equal to a limit does not trigger it. A connection
        /// error skips both queries.
        /// </summary>
        internal Resource ConvertNotificationRuleToResource(Guid dataPowerId, bool connectionError, DataPowerNotificationRule rule, int applicationId)
        {
            var resourceNotificationRule = new Resource
            {
                Name = rule.DisplayName,
                Description = "",
                CategoryId = DataPowerCategories.NotificationRule,
                StatusCode = ResourceStatusCode.OK,
                ApplicationId = applicationId
            };

            // Local time, taken once so that both windows end at the same instant.
            DateTime now = DateTime.Now;

            if (connectionError)
            {
                resourceNotificationRule.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceNotificationRule.LogText = "No connection to DataPower";
            }
            else
            {
                //Warning
                if (logNotificationsDataAccess.CountByCodeAndTime(dataPowerId, now.Subtract(rule.WarningTimeSpan), rule) > rule.WarningLimit)
                {
                    resourceNotificationRule.StatusCode = ResourceStatusCode.WARNING;

                    // A blank or whitespace-only rule text falls back to the generated threshold
                    // message; the error branch below does the same.
                    if (!string.IsNullOrWhiteSpace(rule.WarningLogText))
                    {
                        resourceNotificationRule.LogText = rule.WarningLogText;
                    }
                    else
                    {
                        resourceNotificationRule.LogText =
                            $"Warning the number of notifications is above the threshold of {rule.WarningLimit} notifications";
                    }
                }

                //Error
                if (logNotificationsDataAccess.CountByCodeAndTime(dataPowerId, now.Subtract(rule.ErrorTimeSpan), rule) > rule.ErrorLimit)
                {
                    resourceNotificationRule.StatusCode = ResourceStatusCode.ERROR;

                    if (!string.IsNullOrWhiteSpace(rule.ErrorLogText))
                    {
                        resourceNotificationRule.LogText = rule.ErrorLogText;
                    }
                    else
                    {
                        resourceNotificationRule.LogText =
                            $"Error the number of notifications is above the threshold of {rule.ErrorLimit} notifications";
                    }
                }
            }

            return resourceNotificationRule;
        }

        /// <summary>
        /// Produces one Resource for each object status row of the DataPower. Rows in Deleted
        /// config state get no Resource at all when IncludeConfigStateDeleted is false. DataPowerId
        /// must have a value, because Nullable.Value throws otherwise. An empty status table yields
        /// an empty list rather than an UNEVALUATED entry.
        /// </summary>
        internal IEnumerable<Resource> ConvertServicesToResources(DataPowerSnmp datapowerSnmpLogger, bool connectionError, int applicationId)
        {
            var resourceList = new List<Resource>();

            IEnumerable<DpObjectStatus> objectStatusEnumeration =
                    objectStatusDataAccess.SelectAll(datapowerSnmpLogger.DataPowerId.Value);

            foreach (var objectStatus in objectStatusEnumeration)
            {
                if ((datapowerSnmpLogger.Service.IncludeConfigStateDeleted == false) &&
                    (objectStatus.ConfigState == DpObjectStatusConfigState.Deleted))
                {
                    continue;
                }

                var serviceName = CreateServiceName(objectStatus);

                var resourceObjectStatus = new Resource
                {
                    Name = serviceName,
                    Description = "",
                    CategoryId = DataPowerCategories.Service,
                    StatusCode = ResourceStatusCode.OK,
                    ApplicationId = applicationId
                };

                // The Resource is added before evaluation so that it stays in the list even when
                // the enabled-and-up case ends the iteration early with OK.
                resourceList.Add(resourceObjectStatus);

                if (connectionError)
                {
                    resourceObjectStatus.StatusCode = ResourceStatusCode.UNEVALUATED;
                    resourceObjectStatus.LogText = "No connection to DataPower";
                }
                else
                {
                    // Four admin and operational combinations are graded. Enabled and up stays OK,
                    // enabled and down is ERROR with the error code, disabled and down is WARNING,
                    // and disabled yet running is ERROR. Any other pair of state values leaves OK
                    // with no LogText.
                    if ((objectStatus.AdminState == DpStatusObjectStatusAdminState.Enabled) &&
                        (objectStatus.OpState == DpStatusObjectStatusOpState.Up))
                    {
                        continue;
                    }
                    else if ((objectStatus.AdminState == DpStatusObjectStatusAdminState.Enabled) &&
                             (objectStatus.OpState == DpStatusObjectStatusOpState.Down))
                    {
                        resourceObjectStatus.StatusCode = ResourceStatusCode.ERROR;
                        resourceObjectStatus.LogText = "Service is not running, error: " + objectStatus.ErrorCode;
                    }
                    else if ((objectStatus.AdminState == DpStatusObjectStatusAdminState.Disabled) &&
                             (objectStatus.OpState == DpStatusObjectStatusOpState.Down))
                    {
                        resourceObjectStatus.StatusCode = ResourceStatusCode.WARNING;
                        resourceObjectStatus.LogText = "Service in administrative state disabled";
                    }
                    else if ((objectStatus.AdminState == DpStatusObjectStatusAdminState.Disabled) &&
                             (objectStatus.OpState == DpStatusObjectStatusOpState.Up))
                    {
                        resourceObjectStatus.StatusCode = ResourceStatusCode.ERROR;
                        resourceObjectStatus.LogText = "Service in administrative state disabled but is running";
                    }
                }
            }

            return resourceList;
        }

        /// <summary>
        /// Only the first memory status row is used. The query runs even when connectionError is
        /// set, and connectionError is checked before the row, so with no connection the result is
        /// UNEVALUATED even if a row exists.
        /// </summary>
        internal Resource ConvertMemoryToResource(DataPowerSnmp datapowerSnmpLogger, bool connectionError, int applicationId)
        {
            var memoryStatusDataAccess = new MemoryStatusDataAccess(_settings.MonitorAgentConnectionString);
            var memoryStatus = memoryStatusDataAccess.SelectAll(datapowerSnmpLogger.DataPowerId.Value).FirstOrDefault();

            var resourceMemory = new Resource
            {
                Name = "Available memory",
                Description = "",
                CategoryId = DataPowerCategories.Memory,
                StatusCode = ResourceStatusCode.OK,
                ApplicationId = applicationId
            };

            if (connectionError)
            {
                resourceMemory.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceMemory.LogText = "No connection to DataPower";
            }
            else if (memoryStatus == null)
            {
                resourceMemory.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceMemory.LogText = "No information could be fetched";
            }
            else
            {
                String logText;
                // logText is computed here and assigned to the resource, so a memory warning
                // or error carries its LogText.
                resourceMemory.StatusCode = EvaluateFreeMemory(datapowerSnmpLogger.HealthCheck.FreeMemory, new MemoryUsage { FreeMemory = memoryStatus.FreeMemory, TotalMemory = memoryStatus.TotalMemory }, out logText);
                resourceMemory.LogText = logText;
            }

            return resourceMemory;
        }

        /// <summary>
        /// There are two modes. Fixed compares FreeMemory against limit times Kilobyte, and Percent
        /// compares the free share of TotalMemory against the limit. Limits are exclusive lower
        /// bounds, and error is checked before warning. Example, Percent with ErrorLimit 10 and
        /// WarningLimit 20: 150 free of 1000 is 15 %, which gives WARNING. Any other EvaluationType
        /// returns OK with empty text, and null settings return UNEVALUATED.
        /// </summary>
        internal static ResourceStatusCode EvaluateFreeMemory(FreeLimit settings, MemoryUsage memoryUsage, out String logText)
        {
            logText = "";

            ResourceStatusCode resourceCode = ResourceStatusCode.OK;

            if (settings != null)
            {
                if (settings.EvaluationType == FreeEvaluationType.Fixed)
                {
                    if (memoryUsage.FreeMemory < (settings.ErrorLimit*Kilobyte))
                    {
                        logText = $"Error the free memory is below the threshold of {settings.ErrorLimit} MB";
                        resourceCode = ResourceStatusCode.ERROR;
                    }
                    else if (memoryUsage.FreeMemory < (settings.WarningLimit * Kilobyte))
                    {
                        logText = $"Warning the free memory is below the threshold of {settings.WarningLimit} MB";
                        resourceCode = ResourceStatusCode.WARNING;
                    }
                }
                else if (settings.EvaluationType == FreeEvaluationType.Percent)
                {
                    var percentageLeft = GetFreeMemoryProcent(memoryUsage);
                    if (percentageLeft < settings.ErrorLimit)
                    {
                        logText = $"Error the free memory is below the threshold of {settings.ErrorLimit} %";
                        resourceCode = ResourceStatusCode.ERROR;
                    }
                    else if (percentageLeft < settings.WarningLimit)
                    {
                        logText = $"Warning the free memory is below the threshold of {settings.WarningLimit} %";
                        resourceCode = ResourceStatusCode.WARNING;
                    }
                }
            }
            else
            {
                logText = "The settings for the Agent is not correct verify that the FreeDisk is set";
                resourceCode = ResourceStatusCode.UNEVALUATED;
            }

            return resourceCode;
        }

        /// <summary>
        /// Uses double division, so a TotalMemory of 0 yields Infinity or NaN instead of an
        /// exception; both fail the less-than tests and leave the status OK.
        /// </summary>
        internal static double GetFreeMemoryProcent(MemoryUsage d)
        {
            return (((double)d.FreeMemory) / ((double)d.TotalMemory)) *100;
        }
        
        /// <summary>
        /// Always returns three Resources, in the order encrypted, internal, temporary. All three
        /// are judged from the same first filesystem row, each against its own HealthCheck limit.
        /// Their StatusCode is not set in the initializer, so every branch below assigns it.
        /// </summary>
        internal List<Resource> ConvertDiskToResource(DataPowerSnmp datapowerSnmpLogger, bool connectionError, int applicationId)
        {
            var resourceList = new List<Resource>();

            var filesystemStatusDataAccess = new FilesystemStatusDataAccess(_settings.MonitorAgentConnectionString);
            var filesystemStatus = filesystemStatusDataAccess.SelectAll(datapowerSnmpLogger.DataPowerId.Value).FirstOrDefault();

            //Create encrypted filesystem space resource
            var resourceDiskEncrypted = new Resource
            {
                Name = "Encrypted space",
                Description = "",
                CategoryId = DataPowerCategories.Disk,
                ApplicationId = applicationId
            };
            resourceList.Add(resourceDiskEncrypted);

            // Precedence is the same as for memory: no connection first, then no row, then
            // threshold evaluation. The internal and temporary blocks below repeat this pattern.
            if (connectionError)
            {
                resourceDiskEncrypted.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceDiskEncrypted.LogText = "No connection to DataPower";
            }
            else if (filesystemStatus == null)
            {
                resourceDiskEncrypted.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceDiskEncrypted.LogText = "No information could be fetched";
            }
            else
            {
                String logText;
                resourceDiskEncrypted.StatusCode = EvaluateEachFreeDiskSpace(datapowerSnmpLogger.HealthCheck.FreeSpaceEncrypted, new DiskUsage { TotalFreeSpace = filesystemStatus.FreeEncrypted, TotalSize = filesystemStatus.TotalEncrypted }, out logText);
                resourceDiskEncrypted.LogText = logText;
            }

            //Create internal filesystem space resource
            var resourceDiskInternal = new Resource
            {
                Name = "Internal space",
                Description = "",
                CategoryId = DataPowerCategories.Disk,
                ApplicationId = applicationId
            };
            resourceList.Add(resourceDiskInternal);

            if (connectionError)
            {
                resourceDiskInternal.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceDiskInternal.LogText = "No connection to DataPower";
            }
            else if (filesystemStatus == null)
            {
                resourceDiskInternal.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceDiskInternal.LogText = "No information could be fetched";
            }
            else
            {
                String logText;
                resourceDiskInternal.StatusCode = EvaluateEachFreeDiskSpace(datapowerSnmpLogger.HealthCheck.FreeSpaceInternal, new DiskUsage { TotalFreeSpace = filesystemStatus.FreeInternal, TotalSize = filesystemStatus.TotalInternal }, out logText);
                resourceDiskInternal.LogText = logText;
            }

            //Create temporary filesystem space resource
            var resourceDiskTemporary = new Resource
            {
                Name = "Temporary space",
                Description = "",
                CategoryId = DataPowerCategories.Disk,
                ApplicationId = applicationId
            };
            resourceList.Add(resourceDiskTemporary);

            if (connectionError)
            {
                resourceDiskTemporary.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceDiskTemporary.LogText = "No connection to DataPower";
            }
            else if (filesystemStatus == null)
            {
                resourceDiskTemporary.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceDiskTemporary.LogText = "No information could be fetched";
            }
            else
            {
                String logText;
                resourceDiskTemporary.StatusCode = EvaluateEachFreeDiskSpace(datapowerSnmpLogger.HealthCheck.FreeSpaceTemporary, new DiskUsage { TotalFreeSpace = filesystemStatus.FreeTemporary, TotalSize = filesystemStatus.TotalTemporary }, out logText);
                resourceDiskTemporary.LogText = logText;
            }
            return resourceList;
        }

        /// <summary>
        /// Mirrors EvaluateFreeMemory, except that Fixed compares TotalFreeSpace with the limit
        /// directly, with no Kilobyte scaling, so the limit is read in the same unit as
        /// TotalFreeSpace. Example, Fixed with ErrorLimit 500 and WarningLimit 1000: 800 free gives
        /// WARNING, 400 gives ERROR, and exactly 500 gives WARNING because the tests are strict.
        /// </summary>
        internal static ResourceStatusCode EvaluateEachFreeDiskSpace(FreeLimit settings, DiskUsage diskUsage, out String logText)
        {
            logText = "";

            ResourceStatusCode resourceCode = ResourceStatusCode.OK;

            if (settings != null)
            {
                if(settings.EvaluationType == FreeEvaluationType.Fixed)
                {
                    if (diskUsage.TotalFreeSpace < settings.ErrorLimit)
                    {
                        logText = $"Error the free disk space is below the threshold of {settings.ErrorLimit} MB";
                        resourceCode = ResourceStatusCode.ERROR;
                    }
                    else if (diskUsage.TotalFreeSpace < settings.WarningLimit)
                    {
                        logText = $"Warning the free disk space is below the threshold of {settings.WarningLimit} MB";
                        resourceCode = ResourceStatusCode.WARNING;
                    }
                }
                else if (settings.EvaluationType == FreeEvaluationType.Percent)
                {
                    var percentageLeft = GetDiskFreeSpaceProcent(diskUsage);
                    if (percentageLeft < settings.ErrorLimit)
                    {
                        logText = $"Error the free disk space is below the threshold of {settings.ErrorLimit} %";
                        resourceCode = ResourceStatusCode.ERROR;
                    }
                    else if (percentageLeft < settings.WarningLimit)
                    {
                        logText = $"Warning the free disk space is below the threshold of {settings.WarningLimit} %";
                        resourceCode = ResourceStatusCode.WARNING;
                    }
                }
                
            }
            else
            {
                logText = "The settings for the Agent is not correct verify that the FreeDisk is set";
                resourceCode = ResourceStatusCode.UNEVALUATED;
            }

            return resourceCode;
        }

        /// <summary>
        /// As with memory, a TotalSize of 0 gives Infinity or NaN, which leaves the disk OK.
        /// </summary>
        internal static double GetDiskFreeSpaceProcent(DiskUsage d)
        {
            return (((double)d.TotalFreeSpace) / ((double)d.TotalSize))*100;
        }

        /// <summary>
        /// Grades Load from the first system usage row against HealthCheck.SystemUsageLimit, which
        /// must not be null when a row exists. Limits are exclusive upper bounds, and error is
        /// checked first. Example: with WarningLimit 80 and ErrorLimit 95, a Load of 90 gives
        /// WARNING, and so does a Load of exactly 95.
        /// </summary>
        internal Resource ConvertCpuToResource(DataPowerSnmp datapowerSnmpLogger, bool connectionError, int applicationId)
        {
            var systemUsageDataAccess = new SystemUsageDataAccess(_settings.MonitorAgentConnectionString);
            var systemUsage = systemUsageDataAccess.SelectAll(datapowerSnmpLogger.DataPowerId.Value).FirstOrDefault();

            var resourceCpu = new Resource
            {
                Name = "CPU",
                Description = "",
                CategoryId = DataPowerCategories.Cpu,
                StatusCode = ResourceStatusCode.OK,
                ApplicationId = applicationId
            };

            if (connectionError)
            {
                resourceCpu.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceCpu.LogText = "No connection to DataPower";
            }
            else if (systemUsage == null)
            {
                resourceCpu.StatusCode = ResourceStatusCode.UNEVALUATED;
                resourceCpu.LogText = "No information could be fetched";
            }
            else
            {
                if (systemUsage.Load > datapowerSnmpLogger.HealthCheck.SystemUsageLimit.ErrorLimit)
                {
                    resourceCpu.StatusCode = ResourceStatusCode.ERROR;
                    resourceCpu.LogText =
                        $"Error the load has been above the threshold of {datapowerSnmpLogger.HealthCheck.SystemUsageLimit.ErrorLimit} %";
                }
                else if (systemUsage.Load > datapowerSnmpLogger.HealthCheck.SystemUsageLimit.WarningLimit)
                {
                    resourceCpu.StatusCode = ResourceStatusCode.WARNING;
                    resourceCpu.LogText =
                        $"Warning the load has been above the threshold of {datapowerSnmpLogger.HealthCheck.SystemUsageLimit.WarningLimit} %";
                }
            }
            return resourceCpu;
        }

        /// <summary>
        /// Builds "[class label] name". The label comes from the Class enum's DescriptionAttribute,
        /// or its ToString when there is none, and the name comes from Name, or Instance when Name
        /// is null. Example: no description, Class printing as X, Name null and Instance "a1" gives
        /// "[X] a1". The missing-description message is logged only when EnableDebugOutput is set,
        /// but a null Name is always logged as an error.
        /// </summary>
        private string CreateServiceName(DpObjectStatus objectStatus)
        {
            DescriptionAttribute att = objectStatus.Class.GetAttributeOfType<DescriptionAttribute>();

            if ((att == null) && (_settings.EnableDebugOutput))
            {
                _log.DebugFormat("Could not find Name/Description for objectStatus.Class {0} ({1})", objectStatus.Class.ToString(), (int)objectStatus.Class);
            }

            if (objectStatus.Name == null)
            {
                _log.ErrorFormat("objectStatus.Name is NULL for Instance ({0}), Class {1}", objectStatus.Instance, att == null ? objectStatus.Class.ToString() : att.Description);
            }

            string result = $"[{(att == null ? objectStatus.Class.ToString() : att.Description)}] {(objectStatus.Name ?? objectStatus.Instance)}";
            return result;
        }

        /// <summary>
        /// The integer arguments are cast before dividing, so a depth of 3 out of 4 gives 75 rather
        /// than 0; a maxDepth of 0 gives Infinity or NaN.
        /// </summary>
        internal static double GetUsagePercentage(int depth, int maxDepth)
        {
            return (((double)depth / ((double)maxDepth)) *100);
        }

        /// <summary>
        /// Looks up the DataPower by applicationName and its notification rule by resourceName
        /// using Strings.Compare. It throws a plain Exception when either is missing, then resolves
        /// the database id by the DataPower name. The view model carries the rule's limits and
        /// readable spans. Its rows are one page of the same notification query used for status,
        /// taken over the longer of the two spans.
        /// </summary>
        internal ListNotificationsViewModel ActionListNotifications(SettingsModel settingsModel, string resourceName, string applicationName, int numberOfItems, int page)
        {
            DataPowerSnmp dataPowerSnmp = settingsModel.DataPowerSnmps.FirstOrDefault(dp => Gallerel.Libraries.Common.Generic.Strings.Compare(dp.Name, applicationName));
            if (dataPowerSnmp == null) throw new Exception("Could not find Data Power");

            DataPowerNotificationRule timeLimit = dataPowerSnmp.NotificationRules.FirstOrDefault(nr => Gallerel.Libraries.Common.Generic.Strings.Compare(nr.DisplayName, resourceName));
            if (timeLimit == null) throw new Exception("Could not find Notification Rule");

            var dataPowerDataAccess = new DataPowerDataAccess(_settings.MonitorAgentConnectionString);
            var dataPowerId = dataPowerDataAccess.SelectByName(dataPowerSnmp.Name).DataPowerId;

            var dap = new ListNotificationsViewModel
            {
                Name = timeLimit.DisplayName,
                Sort = Order.DESC,
                WarningLimit = timeLimit.WarningLimit,
                ErrorLimit = timeLimit.ErrorLimit,
                WarningTimeSpan = TimeSpans.ToReadableString(timeLimit.WarningTimeSpan, fractionsDecimals: 0, displayFormat: TimeSpans.DisplayFormat.Short),
                ErrorTimeSpan = TimeSpans.ToReadableString(timeLimit.ErrorTimeSpan, fractionsDecimals: 0, displayFormat: TimeSpans.DisplayFormat.Short)
            };

            var now = DateTime.Now;

            // The longer span is used so that every notification counting toward either the
            // warning or the error test is listed; with a 1-hour warning span and a 1-day error
            // span, for example, the last day is listed.
            var mean = (timeLimit.WarningTimeSpan > timeLimit.ErrorTimeSpan ? timeLimit.WarningTimeSpan : timeLimit.ErrorTimeSpan);

            // The total count feeds pagination, and the paged select fetches only numberOfItems
            // rows for the requested page. Both use the same window start, so the page count
            // matches the rows available.
            var items = logNotificationsDataAccess.CountByCodeAndTime(dataPowerId, now.Subtract(mean), timeLimit);
            var result = logNotificationsDataAccess.SelectByCodeAndTime(dataPowerId, now.Subtract(mean), timeLimit, page, numberOfItems);

            foreach (var ln in result)
            {
                dap.Messages.Add(CreateRow(now, settingsModel, timeLimit, ln));
            }

            // GeneratePages runs only after the pagination object has been built from the total,
            // the page and the page size.
            dap.Pagination = new PaginationViewModel(items, page, numberOfItems);
            dap.Messages = dap.Messages;
            dap.Pagination.GeneratePages();

            return dap;
        }

        /// <summary>
        /// Returns the Type enum's description, or its ToString when there is none, and "unknown"
        /// if anything in the lookup throws. A missing description is logged as a warning on every
        /// call.
        /// </summary>
        private string GetTypeName(DpLogNotification dpLogNotification)
        {
            try
            {
                DescriptionAttribute att = dpLogNotification.Type.GetAttributeOfType<DescriptionAttribute>();

                if (att == null)
                {
                    _log.WarnFormat("Could not find Name/Description for dpLogNotification.Type {0} ({1})", dpLogNotification.Type.ToString(), (int)dpLogNotification.Type);
                }

                string result = $"{(att == null ? dpLogNotification.Type.ToString() : att.Description)}";
                return result;
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Uses the same lookup and the same "unknown" fallback as GetTypeName, applied to
        /// Severity.
        /// </summary>
        private string GetSeverityName(DpLogNotification dpLogNotification)
        {
            try
            {
                DescriptionAttribute att = dpLogNotification.Severity.GetAttributeOfType<DescriptionAttribute>();

                if (att == null)
                {
                    _log.WarnFormat($"Could not find Name/Description for dpLogNotification.Severity {dpLogNotification.Severity} ({(int)dpLogNotification.Severity})");
                }

                string result = $"{(att == null ? dpLogNotification.Severity.ToString() : att.Description)}";
                return result;
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Grades one notification by age against the same now used for the query. A notification
        /// newer than now minus ErrorTimeSpan is ERROR, one newer than now minus WarningTimeSpan is
        /// WARNING, and any other is OK. Example: with a 1-hour error span and a 1-day warning
        /// span, a notification 3 hours old is WARNING. If ErrorTimeSpan is the longer span, no row
        /// can be WARNING. LogNotificationId must have a value.
        /// </summary>
        private ListNotificationsRowViewModel CreateRow(DateTime now, SettingsModel settingsModel, DataPowerNotificationRule timeLimit, DpLogNotification dpLogNotification)
        {
            ResourceStatusCode state = ResourceStatusCode.OK;
            if (now.Subtract(timeLimit.ErrorTimeSpan) < dpLogNotification.LogDateTime)
            {
                state = ResourceStatusCode.ERROR;
            }
            else if (now.Subtract(timeLimit.WarningTimeSpan) < dpLogNotification.LogDateTime)
            {
                state = ResourceStatusCode.WARNING;
            }

            var dapr = new ListNotificationsRowViewModel
            {
                Domain = dpLogNotification.Domain,
                EventCode = dpLogNotification.EventCode,
                LogDateTime = dpLogNotification.LogDateTime,
                ObjectName = dpLogNotification.ObjectName,
                Severity = GetSeverityName(dpLogNotification),
                Type = GetTypeName(dpLogNotification),
                LogNotificationId = dpLogNotification.LogNotificationId.Value,
                DateTime = SourceHelper.GetCultureDateTimeFormat(settingsModel.CultureInfo, dpLogNotification.LogDateTime.ToLocalTime()),
                StatusCode = state,
                LogText = dpLogNotification.Text
            };

            return dapr;
        }
    }
}
