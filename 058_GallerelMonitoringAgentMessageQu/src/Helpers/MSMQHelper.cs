/*
 * Monitors and operates MSMQ queues on a local or remote host through System.Messaging, WMI and
 * the service controller. EnumerateQueues gathers MsmqDetail records (oldest arrival time, depth,
 * size limits) for private, public and system queues. CreateQueuesResources then turns those
 * records into status Resources, using per-queue or default thresholds, WMI byte counters and
 * registry quotas. The Action methods list, download, post, purge and delete messages, and most of
 * them build queue addresses through GetQueuePath. The class keeps no state apart from the shared
 * logger. Several helpers overwrite MessageReadPropertyFilter on the MessageQueue they receive, so
 * each sets its own filter before reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using Newtonsoft.Json;
using log4net;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.MessageQueue.Base.Helper;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using static Gallerel.MonitoringAgent.MessageQueue.MSMQ.MessageFormatters.ByteArrayMessageFormatter;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.MessageFormatters;
using Gallerel.Libraries.Models.Generic.File;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers
{
    using MessageQueue = System.Messaging.MessageQueue;

    public class MSMQHelper : QueueEvaluationHelper
    {
        /// <summary>
        /// Shared logger for every static method. Failures during enumeration and evaluation are
        /// logged here and the method carries on, instead of throwing.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("MSMQHelper");

        /// <summary>
        /// Maps a formatter name to a formatter instance. Only the Json and None formatters receive
        /// the encoding, resolved by GetEncoding. An unrecognised or null name falls back to a
        /// NoneMessageFormatter built with a null encoding. ReadAndAddMessage and SendMSMQMessage
        /// choose their body handling by the concrete type returned here.
        /// </summary>
        public static IMessageFormatter GetMessageFormatter(string messageFormatName, string encoding)
        {
            switch (messageFormatName)
            {
                case "ActiveXMessageFormatter":
                    return new ActiveXMessageFormatter();
                case "BinaryMessageFormatter":
                    return new BinaryMessageFormatter();
                case "ByteArrayUtf8MessageFormatter":
                    return new ByteArrayUtf8MessageFormatter();
                case "JsonMessageFormatter":
                    return new JsonMessageFormatter(GetEncoding(encoding));
                case "XmlMessageFormatter":
                    // The XML formatter is told to expect string bodies only, so bodies that
                    // deserialize to other types fail when Body is read.
                    return new XmlMessageFormatter(new Type[] { typeof(string) });
                case "NoneMessageFormatter":
                    return new NoneMessageFormatter(GetEncoding(encoding));
                default:
                    return new NoneMessageFormatter(null);
            }
        }

        /// <summary>
        /// Confirms that the service named "MSMQ" exists on the host and is running, and throws
        /// otherwise. Errors from ServiceController.GetServices, such as an unreachable host or
        /// denied access, propagate unchanged through the rethrow.
        /// </summary>
        public static void VerifyMSMQService(string hostName)
        {
            try
            {
                var services = ServiceController.GetServices(hostName);
                // The match on the service name is exact and case-sensitive, because it uses ==.
                var msmqService = services.ToList().Find(o => o.ServiceName == "MSMQ");
                if (msmqService != null)
                {
                    if (msmqService.Status != ServiceControllerStatus.Running)
                        throw new Exception("MSMQ Service is NOT running");
                }
                else
                    throw new Exception("MSMQ Service is NOT installed or not accessible");
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Removes every message from the resolved queue. The path is built in direct format-name
        /// form, and with the tab set to "journal" the journal sub-queue is purged instead. Any
        /// failure is wrapped with the queue and server names.
        /// </summary>
        public static void Purge(string hostName, string queueName, string categoryName, string tab = null, MsmqType type = MsmqType.None)
        {
            try
            {
                var queuePath = GetQueuePath(hostName, queueName, categoryName, true, tab, type);
                var queue = new MessageQueue(queuePath);
                queue.Purge();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to purge queue '" + queueName + "' on server '" + hostName + "'", ex);
            }
        }

        /// <summary>
        /// Reads MSMQ storage quotas, store folders and security switches from HKLM on the target
        /// machine. It connects to WMI root\cimv2 there and calls the StdRegProv registry provider
        /// through GetRegistryKey. Connect throws if the host cannot be reached, and callers such
        /// as CreateQueuesResources do not catch that.
        /// </summary>
        public static MsmqProperties GetMsmqProperties(MsmqOption option)
        {
            var connectionOptions = new ConnectionOptions();
            var managementScope = new ManagementScope(@"\\" + option.ConnectionString + "\\root\\cimv2", connectionOptions);
            managementScope.Connect();
            var parametersPath = @"SOFTWARE\Microsoft\MSMQ\Parameters";
            var registry = new ManagementClass(managementScope, new ManagementPath("StdRegProv"), null);

            // Each default decides which registry call is made. The int defaults (-1 and 0) read
            // DWORD values, and the null defaults read string values. The DWORD results arrive as
            // a boxed long from TryParse, which is why they are cast to long and compared against
            // 0 for the flags.
            return new MsmqProperties
            {
                MachineQuota = (long)GetRegistryKey(registry, parametersPath + @"\MachineCache", "MachineQuota", -1),
                MachineJournalQuota = (long)GetRegistryKey(registry, parametersPath + @"\MachineCache", "MachineJournalQuota", -1),
                StoreJournalPath = (string)GetRegistryKey(registry, parametersPath, "StoreJournalPath", null),
                StoreLogPath = (string)GetRegistryKey(registry, parametersPath, "StoreLogPath", null),
                StoreXactLogPath = (string)GetRegistryKey(registry, parametersPath, "StoreXactLogPath", null),
                AllowNonauthenticatedRpc = (long)GetRegistryKey(registry, parametersPath + @"\security", "AllowNonauthenticatedRpc", 0) != 0,
                DenyOldRemoteRead = (long)GetRegistryKey(registry, parametersPath + @"\security", "DenyOldRemoteRead", 0) != 0,
                Hardened_MSMQ = (long)GetRegistryKey(registry, parametersPath, "Hardened_MSMQ", 0) != 0,
                MQS_DepClients = (long)GetRegistryKey(registry, parametersPath + @"\MachineCache", "MQS_DepClients", -1) != 0,
            };
        }

        /// <summary>
        /// Selects the StdRegProv method from the runtime type of defaultValue: null or string
        /// reads a string value, int reads a DWORD. Any other type skips the WMI call and returns
        /// the default unchanged. The first uValue or sValue property found in the output is
        /// returned. uValue is converted to long, while sValue is returned as is.
        /// </summary>
        public static object GetRegistryKey(ManagementClass registry, string keyPath, string valueName, object defaultValue)
        {
            string method = (defaultValue == null) ? "GetStringValue" :
                (defaultValue.GetType() == typeof(int)) ? "GetDWORDValue" :
                (defaultValue.GetType() == typeof(string)) ? "GetStringValue" :
                "";

            if (!string.IsNullOrEmpty(method))
            {
                var inParams = registry.GetMethodParameters(method);
                inParams["hDefKey"] = 0x80000002; // HKLM
                inParams["sSubKeyName"] = keyPath;
                inParams["sValueName"] = valueName;
                // InvokeMethod runs the registry read on the remote machine through WMI. A missing
                // key or value is not thrown here; it shows up in the output parameters.
                var outParams = registry.InvokeMethod(method, inParams, null);
                foreach (PropertyData prop in outParams.Properties)
                {
                    if (prop.Name == "uValue")
                        return TryParse(outParams.Properties["uValue"].Value);
                    if (prop.Name == "sValue")
                        return outParams.Properties["sValue"].Value;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Converts a WMI value to long. A null value gives 0. A conversion failure is logged and
        /// also gives 0, so callers cannot tell a zero registry value from a failed read.
        /// </summary>
        private static long TryParse(object value)
        {
            long result = 0;

            if (value != null)
            {
                try
                {
                    result = Convert.ToInt64(value);
                }
                catch (Exception ex)
                {
                    log.Error("Failed to Convert GetRegistryKey value to Int64.", ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one collection+json Item that describes the MSMQ installation itself: server,
        /// description and the registry settings from GetMsmqProperties. It works only when the
        /// category is "MSMQ"; any other category throws.
        /// </summary>
        public static List<Item> Details(MsmqOption msmqOption, string applicationName, string resourceName, string categoryName)
        {
            var result = new List<Item>();
            if (Strings.Compare(categoryName, @"MSMQ", true))
            {
                var msmqProperties = GetMsmqProperties(msmqOption);
                // The key texts are display labels. Two flags are inverted so that each label
                // reads as the setting it names; for example, AllowNonauthenticatedRpc = false is
                // shown as "Disable un-authenticated RPC calls" = true.
                var optional = new List<object>
                {
                    new { Key = "Limit message storage to (KB)", Value = msmqProperties.MachineQuota },
                    new { Key = "Limit journal storage to (KB)", Value = msmqProperties.MachineJournalQuota },
                    new { Key = "Message files folder", Value = msmqProperties.StoreJournalPath },
                    new { Key = "Message logger folder", Value = msmqProperties.StoreLogPath },
                    new { Key = "Transaction logger folder", Value = msmqProperties.StoreXactLogPath },
                    new { Key = "Enable hardened MSMQ mode", Value = msmqProperties.Hardened_MSMQ },
                    new { Key = "Enable secured remote receiving", Value = msmqProperties.DenyOldRemoteRead },
                    new { Key = "Disable un-authenticated RPC calls", Value = !msmqProperties.AllowNonauthenticatedRpc },
                    new { Key = "Disable dependent client support", Value = !msmqProperties.MQS_DepClients }
                };
                object data = new
                {
                    Applicationname = applicationName,
                    Category = categoryName,
                    Resourcename = resourceName,
                    Servername = msmqOption.ConnectionString,
                    Server_description = msmqOption.Description,
                    Optional = optional
                };
                result.Add(new Item
                {
                    Data = data
                });

                return result;
            }

            throw new Exception("Policy '" + applicationName + "' could not be found for namespace");
        }

        /// <summary>
        /// Returns a view model of a single queue's properties for the private, public or system
        /// categories, and null for any other category. Each property getter talks to MSMQ, so an
        /// inaccessible queue throws from the first getter that fails, except for Transactional,
        /// which is guarded.
        /// </summary>
        public static QueuePropertiesViewModel GetQueuePropertiesViewModel(MsmqOption msmqOption, string categoryName, string queueName)
        {
            QueuePropertiesViewModel result = null;
            if (Strings.Compare(categoryName, @"MSMQ Private Queue", true) || Strings.Compare(categoryName, @"MSMQ Public Queue", true) || Strings.Compare(categoryName, @"MSMQ System Queue", true))
            {
                var queue = new MessageQueue(GetQueuePath(msmqOption.ConnectionString, queueName, categoryName));
                bool isTransactional;
                // Reading Transactional can throw, for example for some remote queues. In that
                // case the queue is reported as transactional.
                try
                {
                    isTransactional = queue.Transactional;
                }
                catch
                {
                    isTransactional = true;
                }

                result = new QueuePropertiesViewModel
                {
                    AccessMode = Enum.GetName(typeof(QueueAccessMode), queue.AccessMode),
                    Authenticate = queue.Authenticate,
                    BasePriority = queue.BasePriority,
                    CanRead = queue.CanRead,
                    CanWrite = queue.CanWrite,
                    Category = queue.Category,
                    Count = MessageQueueDepth(queue),
                    Created = queue.CreateTime,
                    CurrentFormatter = queue.Formatter?.GetType().Name
                };
                result.EncryptionRequired = Enum.GetName(typeof(EncryptionRequired), queue.EncryptionRequired);
                result.FormatName = queue.FormatName;
                long maxQueueSize = queue.MaximumQueueSize;
                // The code treats a size of 0xffffffff as no limit. For that value the string is
                // empty and HasQueueLimit is false; any other size gives true.
                result.HasQueueLimit = !string.IsNullOrWhiteSpace(maxQueueSize.Equals(0xffffffff) ? string.Empty : queue.MaximumQueueSize.ToString());
                result.IsTransactional = isTransactional;
                maxQueueSize = queue.MaximumJournalSize;
                // JournalLimit stays empty when the journal size is 0xffffffff. Otherwise it holds
                // the size as text.
                result.JournalLimit = !maxQueueSize.Equals(0xffffffff) ? queue.MaximumJournalSize.ToString() : string.Empty;
                result.LastModified = queue.LastModifyTime;
                result.MulticastAddress = queue.MulticastAddress;
                result.Name = queue.QueueName;
                result.Path = queue.Path;
                maxQueueSize = queue.MaximumQueueSize;
                // QueueLimit shows "No" for the 0xffffffff size and the numeric size text
                // otherwise.
                result.QueueLimit = !maxQueueSize.Equals(0xffffffff) ? queue.MaximumQueueSize.ToString() : "No";
                result.Subject = queue.Label;
                result.TypeId = queue.Id;
                result.UseJournalQueue = queue.UseJournalQueue;
            }

            return result;
        }

        /// <summary>
        /// Combines two statuses by taking the larger underlying enum value. Severity therefore
        /// follows the numeric order of ResourceStatusCode members. For example, combining Normal
        /// with Warning yields whichever of the two has the higher integer value.
        /// </summary>
        public static ResourceStatusCode GetHighestStatusCode(ResourceStatusCode code1, ResourceStatusCode code2)
        {
            return (ResourceStatusCode)Math.Max((int)code1, (int)code2);
        }

        /// <summary>
        /// Chooses the thresholds for a tab. A matching SpecificQueue overrides the global
        /// MsmqOption. For the "journal" tab, a new QuotaTimeLimit is built from the Journal
        /// thresholds but keeps the parent's warning and error time spans. Any other tab value,
        /// including null, returns the queue-level limits directly.
        /// </summary>
        public static QuotaTimeLimit GetLimitForTab(MsmqOption msmqOption, SpecificQueue specificQueue, string tab)
        {
            MsmqQuotaTimeLimit activeLimit = msmqOption;
            if (specificQueue != null)
            {
                activeLimit = specificQueue;
            }

            if (tab == "journal")
            {
                return new QuotaTimeLimit
                {
                    EvaluationType = activeLimit.Journal.EvaluationType,
                    WarningLimit = activeLimit.Journal.WarningLimit,
                    ErrorLimit = activeLimit.Journal.ErrorLimit,
                    WarningQuota = activeLimit.Journal.WarningQuota,
                    ErrorQuota = activeLimit.Journal.ErrorQuota,
                    WarningTimeSpan = activeLimit.WarningTimeSpan,
                    ErrorTimeSpan = activeLimit.ErrorTimeSpan
                };
            }
            return activeLimit;
        }

        /// <summary>
        /// Builds the message list view for one queue tab. It reads every message on the current
        /// tab, evaluates each one's age, then evaluates the total count. It also scans the
        /// opposite tab to colour that tab's indicator, and finally sorts and pages the rows in
        /// memory. Two enumerators and one WMI query run per call, so the cost grows with queue
        /// depth.
        /// </summary>
        public static ListMessagesViewModel ActionListMessages(MsmqOption msmqOption, string categoryName, string resourceName, string applicationName, int numberOfItems, int page, string tab, MsmqType type = MsmqType.None)
        {
            // Looks up per-queue overrides by the resource name, as passed by the caller.
            var specificQueue = msmqOption.SpecificQueues.FirstOrDefault(q => Strings.Compare(q.Name, resourceName));
            QuotaTimeLimit limit = GetLimitForTab(msmqOption, specificQueue, tab);
            var result = new ListMessagesViewModel
            {
                ApplicationName = applicationName,
                CategoryName = categoryName,
                ServerName = msmqOption.ConnectionString,
                Name = resourceName,
                Sort = Order.DESC,
                WarningLimit = limit.WarningLimit,
                ErrorLimit = limit.ErrorLimit,
                WarningQuota = limit.WarningQuota,
                ErrorQuota = limit.ErrorQuota,
                EvaluationType = limit.EvaluationType,
                WarningTimeSpan = TimeSpans.ToReadableString(limit.WarningTimeSpan),
                ErrorTimeSpan = TimeSpans.ToReadableString(limit.ErrorTimeSpan),
                IsTransactional = true,
                IsTransactionalDisabled = IsRemoteServer(msmqOption.ConnectionString) ? string.Empty : "disabled=\"disabled\"",
                Tab = string.IsNullOrEmpty(tab) ? "messagequeue" : tab,
                IsSystemQueue = false,
                UseJournalQueue = false,
                ErrorPercent = 0,
                MessageQueueTabStatus = ResourceStatusCode.Normal,
                JournalTabStatus = ResourceStatusCode.Normal
            };

            // Opens an enumerator over the selected tab and, through out parameters, reports
            // whether the queue is transactional, whether it is a system queue, whether journaling
            // is on, and the maximum size in KB. Those values feed the view model fields set just
            // below.
            var queueMessagesEnumerator = GetQueueMessagesInformation(msmqOption, categoryName, resourceName, out bool isTransactional, out bool isSystemQueue,
                out bool UseJournalQueue, out double maxSizeInKBytes, tab, type);
            result.IsTransactional = isTransactional;
            result.IsSystemQueue = isSystemQueue;
            result.UseJournalQueue = UseJournalQueue;
            // Posting is disabled for system queues and for the journal category, since those
            // queues are not posting targets.
            result.DisablePost = isSystemQueue || Strings.Compare("MSMQ Journal Queue", categoryName, true);
            var performanceData = GetPerformanceData(resourceName, msmqOption.ConnectionString);
            result.ErrorPercent = 0;
            if (performanceData != null)
            {
                // Percentage of the configured maximum that is in use, rounded half up. The byte
                // count is integer-divided by 1024 before the division by the KB limit. Example:
                // 1,536,000 bytes becomes 1500 KB; with a 3000 KB maximum that is 0.5 × 100 = 50,
                // plus 0.5, floored to 50.
                result.ErrorPercent = Math.Floor(((tab == "journal" ? performanceData.BytesinJournalQueue : performanceData.BytesinQueue) / 1024 / maxSizeInKBytes * 100.0) + 0.5);
            }

            result.Pagination.NumberOfItems = numberOfItems;
            result.Pagination.Page = page;

            // { GENERATE: QUEUE MESSSAGES LIST
            string arrivedMessageMsg = "{0} the message is older than the threshold of {1}";
            // Format strings handed to EvaluateMessages for age and depth messages. Both go to the
            // base class, which fills in the placeholders.
            string countMsg = "{0} the queue depth is above the threshold value for {1} messages";
            // Local time is used for the Overtime column, measured against each message's
            // ArrivedTime.
            var now = System.DateTime.Now;
            long totalnOfMessagesAvailableInQueue = 0;
            ResourceStatusCode messageQueueTabStatus = ResourceStatusCode.Normal;
            ResourceStatusCode journalTabStatus = ResourceStatusCode.Normal;

            // All messages are materialised into rows before paging, because the total count and
            // the worst status both need every message.
            while (queueMessagesEnumerator.MoveNext())
            {
                var item = queueMessagesEnumerator.Current;
                var viewModelRow = new ListQueueMessagesRowViewModel
                {
                    MessageId = item.Id,
                    Label = item.Label,
                    Overtime = TimeSpans.ToReadableString(TimeSpans.Floor(now.Subtract(item.ArrivedTime), 1), 1),
                    DateTime = (item.ArrivedTime.Kind != DateTimeKind.Local) ? item.ArrivedTime : item.ArrivedTime.ToUniversalTime(),
                    Size = Doubles.ConvertByteSizeToString(item.BodyStream.Length, 1)
                };

                // Depth is passed as null, so each row is judged on its own arrival time only.
                // Queue depth is evaluated once, after the loop.
                viewModelRow.StatusCode = EvaluateMessages(limit, item.ArrivedTime, null, out string logText, arrivedMessageMsg, countMsg, limit.EvaluationType);
                viewModelRow.LogText = logText;

                result.QueueMessages.Add(viewModelRow);
                totalnOfMessagesAvailableInQueue++;

                messageQueueTabStatus = GetHighestStatusCode(messageQueueTabStatus, viewModelRow.StatusCode);
            }
            // The enumerator holds a cursor on the queue and is closed explicitly once the scan
            // ends.
            queueMessagesEnumerator.Close();

            // { EVALUATE: COUNT OF MESSAGES
            var countResult = EvaluateMessageCount(limit, totalnOfMessagesAvailableInQueue, out string countLogText, countMsg, limit.EvaluationType);
            // Rows are changed only when the count breaches a threshold. Each row's status is
            // raised to at least the count result, and the count explanation is appended on a new
            // line of its log text.
            if (countResult != ResourceStatusCode.Normal)
                result.QueueMessages.ForEach(row =>
                {
                    row.StatusCode = GetHighestStatusCode(row.StatusCode, countResult);
                    row.LogText = row.LogText + "\n" + countLogText;
                });

            // Only the "journal" tab has a distinct opposite. Any other tab value, including null,
            // is treated as the message queue, so its opposite is "journal".
            var oppositeTab = Strings.Compare(tab,"journal",true) ? "messagequeue" : "journal"; // opposite to current

            // A second enumerator over the other tab. Its out values are not used; only message
            // arrival times matter here.
            var oppositeQueueMessagesEnumerator = GetQueueMessagesInformation(msmqOption, categoryName, resourceName, out bool isTransactional2,
                out bool isSystemQueue2, out bool UseJournalQueue2, out double maxSizeInKBytes2, oppositeTab, type); // for opposite tab

            QuotaTimeLimit limit2 = GetLimitForTab(msmqOption, specificQueue, oppositeTab);
            journalTabStatus = ResourceStatusCode.Normal;
            while (oppositeQueueMessagesEnumerator.MoveNext())
            {
                var item = oppositeQueueMessagesEnumerator.Current;
                var tempCode = EvaluateMessages(limit2, item.ArrivedTime, null, out string logText, arrivedMessageMsg, countMsg, limit2.EvaluationType);
                journalTabStatus = GetHighestStatusCode(journalTabStatus, tempCode);
                // The scan stops once Error is reached, because later messages would only keep the
                // combined status the same or raise it further.
                if (journalTabStatus == ResourceStatusCode.Error) break;
            }
            oppositeQueueMessagesEnumerator.Close();

            // The variable names describe the current and the opposite tab, not a fixed queue.
            // When the journal tab is open, the status computed for it goes to JournalTabStatus
            // and the opposite scan's status goes to MessageQueueTabStatus.
            if (Strings.Compare(tab, "journal", true))
            {
                result.JournalTabStatus = messageQueueTabStatus;
                result.MessageQueueTabStatus = journalTabStatus;
            }
            else
            {
                result.JournalTabStatus = journalTabStatus;
                result.MessageQueueTabStatus = messageQueueTabStatus;
            }

            result.Pagination.TotalNumberOfItemsAvailable = totalnOfMessagesAvailableInQueue;
            // Sorted by arrival time, oldest first, then paged from a 1-based page number.
            // Example: 20 items per page on page 3 skips 40 rows and takes rows 41 to 60. Page 0
            // gives a negative skip, which Skip treats as 0.
            result.QueueMessages = result.QueueMessages.OrderBy(f => f.DateTime).Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();
            PageViewModelExtensions.GeneratePages(result.Pagination);
            return result;
        }

        public static bool IsRemoteServer(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                log.Error("Could not check whether the server is remote or not, the server name is null");
                throw new ArgumentNullException("Server", "Could not check whether the server is remote or not, the server name is null");
            }

            // Lower-casing lets the literal comparisons below match "LOCALHOST" as well.
            serverName = serverName.ToLower();
            if (Strings.Compare(serverName, Environment.MachineName, true) || serverName == "." || serverName == "127.0.0.1" || serverName == "localhost")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the queue path for a tab and returns a message enumerator over it. The read
        /// filter is limited to arrival time, body, label and id. Size, journaling and
        /// transactional flags come back through out parameters, each with a fallback when the
        /// property cannot be read. Path or construction errors are rethrown with the computed
        /// path.
        /// </summary>
        private static MessageEnumerator GetQueueMessagesInformation(MsmqOption msmqOption, string categoryName, string uniqueName,
            out bool isTransactional, out bool isSystemQueue, out bool UseJournalQueue, out double MaxQueueSizeInKB, string tab, MsmqType type = MsmqType.None)
        {
            bool global = false;
            // Converts friendly system-queue names such as "Dead-letter" into technical names and
            // flags system queues. Names in other categories pass through unchanged.
            var msmqQueue = TranslateQueueNameFromUserFriendlyToTechnical(uniqueName, categoryName);

            string queuepath = "";
 
            // global is false, so public queues get a plain server\queue path here rather than a
            // format name.
            queuepath = GetQueuePath(msmqOption.ConnectionString, msmqQueue.QueueName, categoryName, global , tab, type);

            try
            {
                var messagePropertyFilter = new MessagePropertyFilter()
                {
                    AdministrationQueue = false,
                    ArrivedTime = true,
                    CorrelationId = false,
                    Priority = false,
                    ResponseQueue = false,
                    SentTime = false,
                    Body = true,
                    Label = true,
                    Id = true,
                };

                var queue = new MessageQueue(queuepath)
                {
                    MessageReadPropertyFilter = messagePropertyFilter
                };

                try
                {
                    // On the journal tab, the journal's own size is used, and journaling is
                    // reported as on since the journal is being viewed.
                    if (Strings.Compare(tab, "journal", true))
                    {
                        MaxQueueSizeInKB = queue.MaximumJournalSize;
                        UseJournalQueue = true;
                    }
                    else
                    {
                        MaxQueueSizeInKB = queue.MaximumQueueSize;
                        UseJournalQueue = queue.UseJournalQueue;
                    }
                }
                catch (Exception ex)
                {
                    // When the size cannot be read, the limit becomes effectively unlimited, so
                    // the later percentage calculation yields about zero rather than dividing by
                    // an unknown value.
                    MaxQueueSizeInKB = long.MaxValue;
                    UseJournalQueue = false;
                    log.Warn("Problem occurred while trying to get/set UseJournalQueue && MaxQueueSizeInKB properties. Default values set MaxQueueSizeInKB:long.max, UseJournalQueue: false ", ex);
                }

                try
                {
                    isTransactional = false;
                    // System queues report a fixed transactional flag from
                    // TranslateQueueNameFromUserFriendlyToTechnical; only the transactional
                    // dead-letter queue is marked true. Other queues ask MSMQ, and a failed read
                    // is treated as transactional.
                    if(msmqQueue.IsSystemQueue)
                    {
                        isTransactional = msmqQueue.IsTransactional;
                    }
                    else
                    {
                        isTransactional = queue.Transactional;
                    }
                }
                catch
                {
                    isTransactional = true;
                }

                isSystemQueue = msmqQueue.IsSystemQueue;

                // GetMessageEnumerator2 returns a dynamic cursor. The caller must Close it, as
                // ActionListMessages does.
                return queue.GetMessageEnumerator2();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to read queue '" + uniqueName + "' with Computed Path = '" + queuepath + "'", ex);
            }
        }

        /// <summary>
        /// Downloads a single message body, matched by its MSMQ id, as a GZip-compressed stream. If
        /// the message is missing or unreadable, FileNotFoundException is thrown. The filter reads
        /// only id and body.
        /// </summary>
        public static Transfer ActionGetFile(MsmqOption msmqOption, string resourceName, string categoryName, string applicationName, string identifier, string encoding, string formatterName, string tab, MsmqType type = MsmqType.None)
        {
            var messagePropertyFilter = new MessagePropertyFilter()
            {
                AdministrationQueue = false,
                ArrivedTime = false,
                CorrelationId = false,
                Priority = false,
                ResponseQueue = false,
                SentTime = false,
                Body = true,
                Label = false,
                Id = true
            };

            var files = GetQueueMessagesData(msmqOption, messagePropertyFilter, resourceName, categoryName, encoding, formatterName, identifier, tab, type);

            if (files == null || files.Count() == 0)
            {
                // The error text places applicationName where a server name would be expected; the
                // value is passed through as given.
                throw new FileNotFoundException(@"Message with id='" + identifier + "' could not be fetched. Message either does not exist or user does not have read rights on queue '" + resourceName + "' on server '" + applicationName + "'");
            }

            var result = new Transfer
            {
                ContentType = "application/octet-stream",
                Format = FileFormat.Zip
            };

            // Only the first dictionary entry is used. GetQueueData stops after the matching id,
            // so at most one entry is present.
            var messageId = files.First().Key;
            // File-name-unsafe characters in the id become underscores. For example, an id with a
            // backslash between its two parts ends up as "part1_part2.out".
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                messageId = messageId.Replace(c, '_');
            }

            result.Name += messageId + ".out";

            using (var mem = new MemoryStream())
            {
                // Disposing the GZipStream at the end of this block flushes the compressed trailer
                // into mem. That is why the ToArray call comes after the block and not inside it.
                using (var gzip = new System.IO.Compression.GZipStream(mem, System.IO.Compression.CompressionMode.Compress))
                {
                    using (var src = new MemoryStream(files.First().Value))
                    {
                        try
                        {
                            CopyTo(src, gzip);
                        }
                        finally
                        {
                            src.Close();
                        }
                    }

                }

                // result message entity (incc. zipped messages)
                var chunk = mem.ToArray();
                result.Size = chunk.Length;
                result.Content = chunk;
            }

            return result;
        }

        /// <summary>
        /// Sends a message to a private queue addressed by server and queue name, then returns the
        /// new message id. Labels of 250 characters or more are rejected, so 249 is the longest
        /// accepted. The raw payload bytes are decoded as UTF-8 into a string before the formatter
        /// and encoding are applied.
        /// </summary>
        public static string ActionPostMessage(Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Actions.PostMessage msmqPostMessage)
        {
            // With a null request, the null-conditional chain yields null, the check is skipped,
            // and the later member access throws.
            if (msmqPostMessage?.Label?.Length >= 250)
                throw new Exception($"The Subject property cannot exceed the maximum limit of 250 characters. You passed a value with {msmqPostMessage.Label.Length} characters which is not allowd. Operation has been aborted.");

            //format for MSMQ
            string fullQueueName = QueuePathForPrivateQueue(msmqPostMessage.Server.Trim(), msmqPostMessage.QueueName.Trim());

            // Shared options for both branches: serializable isolation and a one-minute timeout.
            TransactionOptions txOpt = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.Serializable,
                Timeout = new TimeSpan(0, 1, 0)
            };
            
            if (msmqPostMessage.IsTransactional)
            {
                // Required joins or creates an ambient transaction. The Automatic send in
                // SendMSMQMessage enlists in it, and the message is committed only when Complete
                // runs. An exception leaves the scope without Complete, so the send is rolled
                // back.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, txOpt, EnterpriseServicesInteropOption.Full))
                {
                    // grab the messageid to return it when it all goes through nicely
                    var msgId = SendMSMQMessage(fullQueueName, System.Text.Encoding.UTF8.GetString(msmqPostMessage.Message, 0, msmqPostMessage.Message.Length), msmqPostMessage.Label, msmqPostMessage.IsTransactional, GetMessageFormatter(msmqPostMessage.FormatterName, msmqPostMessage.Encoding), msmqPostMessage.Encoding);
                    scope.Complete();
                    return msgId;
                }
            }
            else
            {
                // Suppress runs the non-transactional send outside any ambient transaction, so an
                // enclosing caller transaction cannot capture it.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Suppress, txOpt, EnterpriseServicesInteropOption.Full))
                {
                    // grab the messageid to return it when it all goes through nicely
                    var msgId = SendMSMQMessage(fullQueueName, System.Text.Encoding.UTF8.GetString(msmqPostMessage.Message, 0, msmqPostMessage.Message.Length), msmqPostMessage.Label, msmqPostMessage.IsTransactional, GetMessageFormatter(msmqPostMessage.FormatterName, msmqPostMessage.Encoding), msmqPostMessage.Encoding);
                    scope.Complete();
                    return msgId;
                }
            }
        }

        /// <summary>
        /// Creates the queue handle and message, prepares the body according to formatter and
        /// encoding, and sends it. The message id is assigned once Send completes. Any failure is
        /// rethrown with the path, body, label, transactional flag and formatter type in the
        /// message, so full message bodies can end up in logs.
        /// </summary>
        private static string SendMSMQMessage(string fullQueueName, string messageBody, string messageLabel, bool isTransactional, IMessageFormatter messageFormatter, string encoding)
        {
            try
            {
                MessageQueue messageQueue = new MessageQueue
                {
                    Path = fullQueueName
                };

                var message = new Message
                {
                    Formatter = messageFormatter
                };

                // Automatic enlists in the ambient System.Transactions transaction opened by
                // ActionPostMessage. None sends outside any transaction.
                var transactionType = isTransactional ? MessageQueueTransactionType.Automatic : MessageQueueTransactionType.None;

                // The None and Json formatters receive the string unchanged and apply their own
                // encoding, handed over from GetMessageFormatter.
                if (messageFormatter.GetType() == typeof(NoneMessageFormatter) || messageFormatter.GetType() == typeof(JsonMessageFormatter))
                {
                    message.Body = messageBody;
                }
                else
                {
                    // Other formatters get the string round-tripped through the chosen encoding.
                    // Characters the encoding cannot represent are replaced. For example, "é"
                    // through ASCII becomes "?", while UTF-8 and UTF-16 leave the text unchanged.
                    switch (encoding)
                    {
                        case "ISO-8859-1":
                            message.Body = Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(messageBody));
                            break;
                        case "Windows-1252":
                            message.Body = Encoding.GetEncoding(1252).GetString(Encoding.GetEncoding(1252).GetBytes(messageBody));
                            break;
                        case "EBCDIC (IBM037)":
                            message.Body = Encoding.GetEncoding("IBM037").GetString(Encoding.GetEncoding("IBM037").GetBytes(messageBody));
                            break;
                        case "ASCII":
                            message.Body = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(messageBody));
                            break;
                        case "UTF-8":
                            message.Body = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(messageBody));
                            break;
                        case "UTF-16":
                            message.Body = Encoding.Unicode.GetString(Encoding.Unicode.GetBytes(messageBody));
                            break;
                        default:
                            message.Body = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(messageBody));
                            break;
                    }
                }

                // The label overload is used only when a label is given, so a null label leaves
                // the queue's default label handling in place.
                if (messageLabel == null)
                {
                    messageQueue.Send(message, transactionType);
                }
                else
                {
                    messageQueue.Send(message, messageLabel, transactionType);
                }

                return message.Id;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in MSMQHandler.SendMSMQMessage. FullQueueName: "
                    + fullQueueName + " MessageBody: " + messageBody + " MessageLabel: "
                    + messageLabel + " IsTransactional: " + isTransactional.ToString()
                    + " MessageFormatter: " + messageFormatter.GetType().ToString(), ex);
            }
        }
  
      
        /// <summary>
        /// Maps the encoding names offered to users onto .NET encodings. Any unknown or null name
        /// falls back to UTF-8. Windows-1252 is looked up by code page and IBM037 by name.
        /// </summary>
        private static Encoding GetEncoding(string encoding)
        {
            switch (encoding)
            {
                case "ISO-8859-1":
                    return Encoding.GetEncoding("ISO-8859-1");
                case "Windows-1252":
                    return Encoding.GetEncoding(1252);
                case "EBCDIC (IBM037)":
                    return Encoding.GetEncoding("IBM037");
                case "ASCII":
                    return Encoding.ASCII;
                case "UTF-8":
                    return Encoding.UTF8;
                case "UTF-16":
                    return Encoding.Unicode;
                default:
                    return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Downloads every message on the tab as a single file. The bodies are packed into a ZIP by
        /// MessagePackageStream, and that ZIP is then GZip-compressed, so the content is a gzip of
        /// a zip. identifier is not used, because a null id is passed so that all messages are
        /// read.
        /// </summary>
        public static Transfer ActionGetAllFilesAsZip(MsmqOption msmqOption, string resourceName, string categoryName, string applicationName, string identifier, string encoding, string formatterName, string tab, MsmqType type = MsmqType.None)
        {
            var messagePropertyFilter = new MessagePropertyFilter()
            {
                AdministrationQueue = false,
                ArrivedTime = false,
                CorrelationId = false,
                Priority = false,
                ResponseQueue = false,
                SentTime = false,
                Body = true,
                Label = false,
                Id = true
            };

            // Every message body is held in memory at once, first in the dictionary and then in
            // the zip and gzip buffers.
            var Files = GetQueueMessagesData(msmqOption, messagePropertyFilter, resourceName, categoryName, encoding, formatterName, null, tab, type);
            var result = new Transfer
            {
                ContentType = "application/octet-stream",
                Format = FileFormat.Zip,
                Name = Guid.NewGuid().ToString() + ".zip"
            };

            using (var mem = new MemoryStream())
            {
                using (var gzip = new System.IO.Compression.GZipStream(mem, System.IO.Compression.CompressionMode.Compress))
                {
                    using (var src = MessagePackageStream(Files))
                    {
                        try
                        {
                            CopyTo(src, gzip);
                        }
                        finally
                        {
                            src.Close();
                        }
                    }
                }

                // result message entity (incc. zipped messages)
                var chunk = mem.ToArray();
                result.Size = chunk.Length;
                result.Content = chunk;
            }

            return result;
        }

        /// <summary>
        /// Builds an in-memory ZIP with one entry per message, named after the sanitised message id
        /// plus ".out" and stamped with the current time. The returned stream is positioned at 0
        /// and owned by the caller.
        /// </summary>
        private static Stream MessagePackageStream(Dictionary<string, byte[]> fileList)
        {
            var outputStream = new MemoryStream();
            var ziputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputStream);

            foreach (var file in fileList)
            {
                // Each body is copied into its own stream and rewound, so StreamUtils.Copy reads
                // it from the start.
                var src = new MemoryStream();
                using (var srcc = new MemoryStream(file.Value))
                {
                    try
                    {
                        CopyTo(srcc, src);
                    }
                    finally
                    {
                        srcc.Close();
                    }
                }

                src.Position = 0;

                string fileName = file.Key;
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(c, '_');
                }
                fileName = fileName + ".out";

                var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileName)
                {
                    DateTime = DateTime.Now
                };

                ziputStream.PutNextEntry(entry);

                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(src, ziputStream, new byte[4096]);
                ziputStream.CloseEntry();
            }

            ziputStream.IsStreamOwner = false; // False stops the Close also Closing the underlying stream.
            ziputStream.Close();              // Must finish the ZipOutputStream before using
                                              //          outputMemStream.
            outputStream.Position = 0;

            return outputStream;

        }

        /// <summary>
        /// Reads message bodies from a queue into a dictionary keyed by message id. If messageId is
        /// given, at most that one message is returned; otherwise every message is returned. The
        /// queue handle is disposed when the read ends.
        /// </summary>
        private static Dictionary<string, byte[]> GetQueueMessagesData(MsmqOption msmqOption, MessagePropertyFilter filter, string uniqueName, string categoryName, string encoding, string formatterName, string messageId = null, string tab = null, MsmqType type = MsmqType.None)
        {
            var serverName = ReplaceLocalhost(msmqOption.ConnectionString);

            // This initial value is always replaced by the switch below.
            var destinationName = serverName + @"\" + uniqueName;

            switch (uniqueName)
            {
                // The technical dead-letter names get a direct OS format name here. All other
                // names, including friendly names, go through GetQueuePath with direct format
                // names enabled.
                case "System$;DEADXACT":
                    destinationName = "FORMATNAME:DIRECT=OS:" + serverName + @"\System$;DeadXact";
                    break;
                case "System$;DEADLETTER":
                    destinationName = "FORMATNAME:DIRECT=OS:" + serverName + @"\System$;DEADLETTER";
                    break;
                default:
                    destinationName = GetQueuePath(serverName, uniqueName, categoryName, true, tab, type);
                    break;
            }

            using (var queue = new MessageQueue(destinationName) { MessageReadPropertyFilter = filter })
            {
                return GetQueueData(queue, uniqueName, messageId, encoding, formatterName);
            }
        }

        /// <summary>
        /// Walks the queue with a cursor, sets the requested formatter on each message, and
        /// collects bodies through ReadAndAddMessage. With an id given, it stops at the first
        /// match. destinationName is not used in the body.
        /// </summary>
        private static Dictionary<string, byte[]> GetQueueData(MessageQueue queue, string destinationName, string messageId, string encoding, string formatterName)
        {
            Dictionary<string, byte[]> result = new Dictionary<string, byte[]>();

            var messageEnumerator = queue.GetMessageEnumerator2();

            while (messageEnumerator.MoveNext())
            {
                var message = messageEnumerator.Current;
                // The formatter has to be set per message before Body is read, because received
                // messages do not inherit the formatter chosen by the user.
                message.Formatter = GetMessageFormatter(formatterName, encoding);

                if (string.IsNullOrWhiteSpace(messageId))
                {
                    ReadAndAddMessage(encoding, result, message);
                }
                else
                {
                    if (message.Id == messageId)
                    {
                        ReadAndAddMessage(encoding, result, message);
                        break;
                    }
                }
            }
            messageEnumerator.Close();

            return result;
        }

        /// <summary>
        /// Stores one message body as bytes under its id. None-formatter bodies come out as strings
        /// and are stored as UTF-8. Json bodies are read raw from BodyStream as UTF-8. Any other
        /// formatter's stream is read with StreamReader's default detection and re-encoded with the
        /// chosen encoding.
        /// </summary>
        private static void ReadAndAddMessage(string encoding, Dictionary<string, byte[]> result, Message message)
        {
            // The type check is exact, so a subclass of either formatter takes the final branch.
            if (message.Formatter.GetType() == typeof(NoneMessageFormatter))
            {
                // We only save the Body 'None' as that's the most likely scenario that someone would need to look at.
                string body = (string)message.Body;
                result.Add(message.Id, Encoding.UTF8.GetBytes(body));
            }
            else if (message.Formatter.GetType() == typeof(JsonMessageFormatter))
            {
                string body = new System.IO.StreamReader(message.BodyStream, Encoding.UTF8).ReadToEnd();
                result.Add(message.Id, Encoding.UTF8.GetBytes(body));
            }

            else
            {
                Encoding enc = GetEncoding(encoding);
                using (var reader = new StreamReader(message.BodyStream))
                {
                    result.Add(message.Id, enc.GetBytes(reader.ReadToEnd()));
                }
            }
        }

        /// <summary>
        /// Copies in 4096-byte blocks until Read returns 0. Neither stream is rewound or closed
        /// here.
        /// </summary>
        private static void CopyTo(System.IO.Stream src, System.IO.Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Gathers queue details in a fixed order (private, then public, then system), each group
        /// only when its option flag is set. Each enumerator logs its own failures and returns what
        /// it collected, so one failing group does not stop the others.
        /// </summary>
        public static List<MsmqDetail> EnumerateQueues(MsmqOption option)
        {
            List<MsmqDetail> Queues = new List<MsmqDetail>();

            if (option.ListPrivateQueues)
            {
                Queues.AddRange(EnumeratePrivateQueues(option));
            }

            if (option.ListPublicQueues)
            {
                Queues.AddRange(EnumeratePublicQueues(option));
            }

            if (option.ListSystemQueues)
            {
                Queues.AddRange(EnumerateSystemQueues(option));
            }

            return Queues;
        }

        /// <summary>
        /// Builds details for the three system queues. The name is taken from the part after ';' in
        /// the format name, e.g. "DEADLETTER"; a format name without ';' is named "Journal". Size
        /// limits are set to long.MaxValue, so TestQueueSizes never flags system queues.
        /// </summary>
        private static List<MsmqDetail> EnumerateSystemQueues(MsmqOption option)
        {
            var queues = new List<MsmqDetail>();
            try
            {
                var systemQueues = GetSystemQueuesByMachine(option.ConnectionString);
                foreach (var queue in systemQueues)
                {
                    try
                    {
                        var name = "Journal";
                        if (queue.FormatName.Contains(";"))
                        {
                            name = queue.FormatName.Split(';')[1];
                        }

                        // Exclusion filters run against the technical suffix, such as "DEADXACT",
                        // not against the friendly name.
                        if (IsExcluded(name, option))
                        {
                            continue;
                        }

                        var details = new MsmqDetail
                        {
                            Name = name,
                            Server = ReplaceLocalhost(option.ConnectionString),
                            Path = queue.Path,
                            MsmqQueueType = MsmqType.System,
                            MaxJournalSizeInKBytes = long.MaxValue,
                            MaxSizeInKBytes = long.MaxValue,
                            UseJournalQueue = GetUseJournalQueue(queue, name)
                        };

                        queues.Add(details);
                        // The detail is added before it is evaluated. EvaluateQueue catches its
                        // own errors into msmqDetail.Exception, so a failing queue still appears
                        // and is later reported as URLFailure.
                        EvaluateQueue(option, details, queue);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to create MSMQ details for system queue on server: '" + ReplaceLocalhost(option.ConnectionString) + "'", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to Enumerate system queues on server: '" + ReplaceLocalhost(option.ConnectionString) + "'", ex);
            }
            return queues;
        }

        /// <summary>
        /// Fills in the oldest-message timestamp and depth for a queue and, when journaling is on,
        /// for its journal. Depth is counted only when the queue holds a message and its evaluation
        /// type is not None, which avoids full enumeration for idle or unmonitored queues. Errors
        /// are stored on the detail rather than thrown.
        /// </summary>
        private static void EvaluateQueue(MsmqOption option, MsmqDetail msmqDetail, MessageQueue messageQueue)
        {
            try
            {
                var evaluationType = option.EvaluationType;

                msmqDetail.MinTimestamp = MessageMinTimestamp(messageQueue);
                // A null timestamp means the peek failed, and DateTime.MaxValue means the queue
                // was empty. Depth is counted only for a real timestamp.
                if (msmqDetail.MinTimestamp.HasValue && msmqDetail.MinTimestamp != DateTime.MaxValue)
                {
                    evaluationType = GetQueueEvaluationType(option, msmqDetail.Name);
                    if (evaluationType != EvaluationType.None)
                    {
                        msmqDetail.QueueDepth = MessageQueueDepth(messageQueue);
                    }

                }

                // Journal fields start at "empty" values, so queues without journaling report no
                // journal age and a depth of 0.
                msmqDetail.JournalMinTimestamp = DateTime.MaxValue;
                msmqDetail.JournalQueueDepth = 0;
                if (msmqDetail.UseJournalQueue)
                {
                    // The journal is opened with a server\name\Journal$ path built from the
                    // detail's Name and Server.
                    MessageQueue MessageQueue = new MessageQueue(msmqDetail.Server + "\\" + msmqDetail.Name + "\\Journal$");
                    msmqDetail.JournalMinTimestamp = MessageMinTimestamp(MessageQueue);
                    if (msmqDetail.JournalMinTimestamp.HasValue && msmqDetail.JournalMinTimestamp != DateTime.MaxValue)
                    {
                        // Here an excluded name returns without counting the journal depth.
                        if (IsExcluded(msmqDetail.Name, option))
                        {
                            return;
                        }

                        evaluationType = GetQueueEvaluationType(option, msmqDetail.Name, true);
                        if (evaluationType != EvaluationType.None)
                        {
                            msmqDetail.JournalQueueDepth = MessageQueueDepth(MessageQueue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msmqDetail.Exception = ex;
                log.Error("Failed to evaluate queue " + messageQueue.QueueName + " on server: '" + ReplaceLocalhost(option.ConnectionString) + "' ", ex);
            }
        }

        /// <summary>
        /// Returns the evaluation type for a queue or its journal. An exact, case-sensitive name
        /// match in SpecificQueues takes precedence over the global option.
        /// </summary>
        private static EvaluationType GetQueueEvaluationType(MsmqOption option, string queueName, bool isJournal = false)
        {
            MsmqQuotaTimeLimit limit = option;
            var specificQueue = option.SpecificQueues.Where(t => t.Name == queueName).FirstOrDefault();
            if (specificQueue != null)
            {
                limit = specificQueue;
            }
            if (isJournal)
            {
                return limit.Journal.EvaluationType;
            }
            return limit.EvaluationType;
        }

        /// <summary>
        /// Lists public queues registered for the host through directory lookup. Each queue becomes
        /// a detail with size limits and journal flag, then EvaluateQueue runs on it. A failure on
        /// one queue is logged and the loop moves on; a failure of the lookup itself ends with
        /// whatever was collected.
        /// </summary>
        private static List<MsmqDetail> EnumeratePublicQueues(MsmqOption option)
        {
            List<MsmqDetail> Queues = new List<MsmqDetail>();

            try
            {
                var name = ReplaceLocalhost(option.ConnectionString);
                MessageQueueCriteria criteria = new MessageQueueCriteria();
                criteria.MachineName = name;
                var publicQueues = MessageQueue.GetPublicQueues(criteria);

                foreach (var publicQueue in publicQueues)
                {
                    try
                    {
                        var queueName = publicQueue.QueueName;
                        if (IsExcluded(queueName, option))
                        {
                            continue;
                        }

                        var details = new MsmqDetail
                        {
                            Name = queueName,
                            Server = publicQueue.MachineName,
                            Path = publicQueue.Path,
                            MsmqQueueType = MsmqType.Public,
                            UseJournalQueue = GetUseJournalQueue(publicQueue, null)
                        };
                        Queues.Add(details);

                        try
                        {
                            // Sizes are read only for monitored queues. Unmonitored ones get
                            // long.MaxValue, which keeps them out of the size warnings in
                            // TestQueueSizes.
                            if (GetQueueEvaluationType(option, publicQueue.QueueName) != EvaluationType.None)
                            {
                                details.MaxJournalSizeInKBytes = publicQueue.MaximumJournalSize;
                                details.MaxSizeInKBytes = publicQueue.MaximumQueueSize;
                            }
                            else
                            {
                                details.MaxJournalSizeInKBytes = long.MaxValue;
                                details.MaxSizeInKBytes = long.MaxValue;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Failed to get MaximumJournalSize and MaximumQueueSize from public queue " + queueName, ex);
                            // -1 sizes together with ExceptionQuota mark a failed read. TestQuota
                            // later turns ExceptionQuota into a URLFailure status.
                            details.MaxJournalSizeInKBytes = -1;
                            details.MaxSizeInKBytes = -1;
                            details.ExceptionQuota = ex;
                        }

                        EvaluateQueue(option, details, publicQueue);
                    }
                    catch (Exception ex)
                    {
                        string queueString = GetNameAndIdOfQueue(publicQueue);
                        log.Error("Failed to evaluate public queue " + queueString, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to evaluate public queues on server " + ReplaceLocalhost(option.ConnectionString), ex);
            }
            return Queues;
        }

        /// <summary>
        /// Lists the host's private queues and builds details that mirror the public path. The
        /// differences: Path is a direct format name from GetQueuePath, and IsRemoteServer is
        /// recorded, which CreateQueuesResources uses to add placeholder journal resources for
        /// remote queues.
        /// </summary>
        private static List<MsmqDetail> EnumeratePrivateQueues(MsmqOption option)
        {
            List<MsmqDetail> Queues = new List<MsmqDetail>();
            try
            {
                var queues = MessageQueue.GetPrivateQueuesByMachine(ReplaceLocalhost(option.ConnectionString));
                foreach (var queue in queues)
                {
                    try
                    {
                        var queueName = queue.QueueName;

                        if (IsExcluded(queueName, option))
                        {
                            continue;
                        }

                        var details = new MsmqDetail
                        {
                            // All private queues have a Guid as Id. So for private queues we want to use the queue name instead
                            Name = queueName,
                            Server = ReplaceLocalhost(option.ConnectionString),
                            Path = GetQueuePath(option.ConnectionString, queue.QueueName, "MSMQ Private Queue"),
                            MsmqQueueType = MsmqType.Private,
                            UseJournalQueue = GetUseJournalQueue(queue),
                            IsRemoteServer = IsRemoteServer(option.ConnectionString)
                        };
                        Queues.Add(details);

                        // Set a default value
                        try
                        {
                            // Defaults go in first, so an unmonitored queue, or one whose size
                            // read throws, keeps long.MaxValue until the catch block overwrites it
                            // with -1.
                            details.MaxJournalSizeInKBytes = long.MaxValue;
                            details.MaxSizeInKBytes = long.MaxValue;
                            if (GetQueueEvaluationType(option, queue.QueueName) != EvaluationType.None)
                            {
                                details.MaxJournalSizeInKBytes = queue.MaximumJournalSize;
                                details.MaxSizeInKBytes = queue.MaximumQueueSize;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Could not get properties MaximumJournalSize and MaximumQueueSize from private queue " + queueName +
                                ". This can only be performed on a local computer", ex);
                            details.MaxJournalSizeInKBytes = -1;
                            details.MaxSizeInKBytes = -1;
                            details.ExceptionQuota = ex;
                        }

                        EvaluateQueue(option, details, queue);
                    }
                    catch (Exception ex)
                    {
                        string nameAndId = GetNameAndIdOfQueue(queue);
                        log.Error("Failed to create private Msmq Details for " + nameAndId + " private queue and adding it into the Queues list.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to Enumerate private queues on server " + ReplaceLocalhost(option.ConnectionString), ex);
            }
            return Queues;
        }

        /// <summary>
        /// Reads UseJournalQueue and returns false when the read fails. The warning uses the
        /// supplied name, or the queue's own name when none is given.
        /// </summary>
        private static bool GetUseJournalQueue(MessageQueue queue, string name = null)
        {
            try
            {
                return queue.UseJournalQueue;
            }
            catch (Exception ex)
            {
                if (string.IsNullOrEmpty(name))
                {
                    name = queue.QueueName;
                }
                log.Warn("Could not check/get UseJournalQueue for queue " + name + ". This can only be performed on a local queues or Public queues by using the machine name.", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds "name: … and id: …" for log messages. Each property is read in its own guarded
        /// block, so a failure on one still leaves the other available. Unreadable parts are shown
        /// as "[UNKNOWN]".
        /// </summary>
        private static string GetNameAndIdOfQueue(MessageQueue privateQueue)
        {
            string name = null;
            try
            {
                name = privateQueue.QueueName;
            }
            catch
            {
            }

            Guid? id = null;
            try
            {
                id = privateQueue.Id;
            }
            catch
            {
            }

            return "name: " + (name ?? "[UNKNOWN]") + " and id: " + (id != null ? id.Value.ToString() : "[UNKNOWN]");
        }

        private static bool IsExcluded(string name, MsmqOption option)
        {
            // A queue is excluded when any filter's regex matches anywhere in the name. For
            // example, the filter "test" excludes "mytestqueue", because there are no implicit
            // anchors. No filters means nothing is excluded.
            return option.ExcludeFilters.Any(ef => Regex.IsMatch(name, ef.Filter));
        }

        private static string ReplaceLocalhost(string address)
        {
            return Regex.Replace(address, @"^localhost$", ".", RegexOptions.IgnoreCase).Replace(@"127.0.0.1", ".");
        }

        /// <summary>
        /// Opens handles to the three system queues (journal, dead-letter, transactional
        /// dead-letter) in that order, each addressed by a direct format name from GetQueuePath.
        /// Every path is also written to the trace output.
        /// </summary>
        private static MessageQueue[] GetSystemQueuesByMachine(string hostName)
        {
            var queues = new MessageQueue[3];
            
            var queuePath = GetQueuePath(hostName,"System$;JOURNAL", "MSMQ System Queue");
            
            System.Diagnostics.Trace.WriteLine("QueuePath=" + queuePath);
            queues[0] = new MessageQueue(queuePath);
            queuePath = GetQueuePath(hostName, "System$;DEADLETTER", "MSMQ System Queue");
            System.Diagnostics.Trace.WriteLine("QueuePath=" + queuePath);
            queues[1] = new MessageQueue(queuePath);
            queuePath = GetQueuePath(hostName, "System$;DEADXACT", "MSMQ System Queue");
            System.Diagnostics.Trace.WriteLine("QueuePath=" + queuePath);
            queues[2] = new MessageQueue(queuePath);
            
            return queues;
        }

        /// <summary>
        /// Normalises a queue name for addressing. For the system category, the friendly or
        /// technical names of the three system queues map to their technical names, and only the
        /// transactional dead-letter queue is flagged transactional. Any other system name throws
        /// ArgumentException. Other categories return the name unchanged with both flags false.
        /// </summary>
        private static MSMQQueue TranslateQueueNameFromUserFriendlyToTechnical(string queueName, string categoryName)
        {
            var queue = new MSMQQueue
            {
                IsTransactional = false,
                IsSystemQueue = false,
                QueueName = queueName,
            };

            if (Strings.Compare(categoryName, "MSMQ System Queue", true))
            {
                queue.IsSystemQueue = true;
                switch (queueName)
                {
                    case "Journal":
                    case @"System$;JOURNAL":
                        queue.QueueName = @"System$;JOURNAL";
                        break;
                    case "Dead-letter":
                    case @"System$;DEADLETTER":
                        queue.QueueName = @"System$;DEADLETTER";
                        break;
                    case "Transactional dead-letter":
                    case @"System$;DEADXACT":
                        queue.QueueName = @"System$;DEADXACT";
                        queue.IsTransactional = true;
                        break;
                    default:
                        throw new ArgumentException("System queue '" + queueName + "' is not supported", "queueName");
                }
            }
           
            return queue;
        }

        /// <summary>
        /// Builds the MSMQ path or format name for a server, queue, category and tab. The branches
        /// are tried in order: system category first, then journal handling by category or tab,
        /// then private and public. Any other category throws. Null or whitespace server and queue
        /// names throw before any branch runs.
        /// </summary>
        public static string GetQueuePath(string server, string queue, string categoryName, bool directFormatName = false, string tab = null, MsmqType type = MsmqType.None)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                throw new ArgumentNullException("server", "Parameter 'server' cannot be null or empty");
            }

            if (string.IsNullOrWhiteSpace(queue))
            {
                throw new ArgumentNullException("queue", "Parameter 'queue' cannot be null or empty");
            }
   
            if (Strings.Compare(categoryName, "MSMQ System Queue", true))
            {
                // A system queue on this machine is addressed through ".". Example: "Dead-letter"
                // on the local host gives "FormatName:Direct=OS:.\System$;DEADLETTER".
                if (Strings.Compare(server, Environment.MachineName, true))
                {
                    server = ".";
                }
                queue = TranslateQueueNameFromUserFriendlyToTechnical(queue, categoryName).QueueName;
                var computers = (server.Contains("."));
                if (computers)
                {
                    if (server.Split('.').Length == 4) // server type
                        return @"FormatName:Direct=TCP:" + server + @"\" + queue;
                    else
                        return @"FormatName:Direct=OS:" + server + @"\" + queue;
                }
                return @"FormatName:Direct=OS:" + server + @"\" + queue;
            }

            server = ReplaceLocalhost(server);
            // Journal handling is keyed on the type. Public and None each cover both tab cases.
            // For Private or System types, control falls through to the category checks below.
            if (Strings.Compare(categoryName, "MSMQ Journal Queue", true) || Strings.Compare(tab, "journal", true))
            {
                // This public journal path is a plain pathname, not a format name.
                if (type == MsmqType.Public && Strings.Compare(tab, "journal", true))
                {
                    // The 'Format' of a Journal path is different compared to the "regular" queue format (Being: <server name>\<queue name>). Journals only work like this: <server name>\<queue name>;<journal>
                    return server + @"\" + queue + @";JOURNAL";
                }
                else if (type == MsmqType.Public && !Strings.Compare(tab, "journal", true))
                {
                    return server + @"\" + queue;
                }
                else if (type == MsmqType.None && Strings.Compare(tab, "journal", true))
                {
                    // Untyped journal access appends ";JOURNAL" to a direct OS format name, with
                    // surrounding spaces trimmed from both parts.
                    return @"FormatName:Direct=OS:" + server.Trim() + @"\" + queue.Trim() + ";JOURNAL";
                }
                else if (type == MsmqType.None && !Strings.Compare(tab, "journal", true))
                {
                    return QueuePathForPrivateQueue(server, queue);
                }
                
            }

            if (Strings.Compare(categoryName, "MSMQ Private Queue", true))
            {
                if (Strings.Compare(tab, "journal", true))
                {
                    return @"FormatName:Direct=OS:" + server.Trim() + @"\" + queue.Trim() + @";JOURNAL";
                }
                return QueuePathForPrivateQueue(server, queue);
            }
            else if (Strings.Compare(categoryName, "MSMQ Public Queue", true)) 
            {
                if (Strings.Compare(tab, "journal", true))
                {
                    return server + @"\" + queue + @";JOURNAL";
                }
                // Public queues get a plain pathname unless directFormatName is set, in which case
                // they get a TCP or OS format name.
                return QueuePathForublic(server, queue, directFormatName);
            }
            else
            {
                throw new ArgumentException("categoryName '" + categoryName + "' is not implemented", "category");
            }
        }

        /// <summary>
        /// Returns "server\queue" when directFormatName is false. Otherwise it returns a direct
        /// format name: TCP for a four-part dotted address, OS for anything else. Only the queue
        /// part is trimmed.
        /// </summary>
        private static string QueuePathForublic(string server, string queue, bool directFormatName)
        {
            if (!directFormatName)
                return server + @"\" + queue;
            else
            {
                if (server.Contains(".") && server.Split('.').Length == 4)
                {
                    return @"FormatName:Direct=TCP:" + server + @"\" + queue.Trim();
                }
                return @"FormatName:Direct=OS:" + server + @"\" + queue.Trim();
            }
        }

        /// <summary>
        /// Always returns a direct format name, which the remote private queue addressing in
        /// GetQueuePath and ActionPostMessage depends on. Example: "srv01" with "private$\orders"
        /// gives "FormatName:Direct=OS:srv01\private$\orders".
        /// </summary>
        private static string QueuePathForPrivateQueue(string server, string queue) // this will support both IP4 and Name
        {
            if (server.Contains(".") && server.Split('.').Length == 4)
            {
                return @"FormatName:Direct=TCP:" + server + @"\" + queue.Trim();
            }
            return @"FormatName:Direct=OS:" + server + @"\" + queue.Trim();
        }

        /// <summary>
        /// Converts collected queue details into monitoring resources. WMI byte counters are
        /// queried at most once, and only if some queue needs quota checks. Machine quotas are read
        /// from the registry. Then each queue, in name order, is evaluated for age, depth, quota
        /// and size consistency, with an optional journal resource added beside it. Names are made
        /// unique before each resource is added.
        /// </summary>
        public static IEnumerable<Resource> CreateQueuesResources(MsmqOption msmqOption, List<MsmqDetail> queues, int applicationId)
        {
            List<Resource> resources = new List<Resource>();

            List<PerformanceData> performanceDatas = null;
            try
            {
                var Evaluate = false;

                foreach (var queue in queues)
                {

                    var limit = GetLimitForQueue(msmqOption, queue.Name);

                    // Reaching the first queue that needs quota data is enough to justify the
                    // single WMI query. The journal check accepts only ErrorWarningChecking,
                    // matching TestQuota.
                    if (limit.EvaluationType == EvaluationType.ErrorChecking || limit.EvaluationType == EvaluationType.ErrorWarningChecking
                    || limit.Journal.EvaluationType == EvaluationType.ErrorWarningChecking)
                    {
                        Evaluate = true;
                        break;
                    }
                }

                // If the query is skipped or fails, performanceDatas stays null and TestQuota does
                // nothing. A failed WMI read inside GetQueueUsageFromWMI instead yields an empty
                // list, so every lookup misses.
                if (Evaluate)
                    performanceDatas = GetQueueUsageFromWMI(msmqOption.ConnectionString);

            }
            catch (Exception ex)
            {
                log.Error(@"Could not GetQueueUsageFromWMI", ex);
            }

            // This registry read sits outside the try block, so an unreachable host throws out of
            // the whole method.
            MsmqProperties msmqProperties = GetMsmqProperties(msmqOption);
            var machineQuota = msmqProperties.MachineQuota;
            var machineJournalQuota = msmqProperties.MachineJournalQuota;

            foreach (var queue in queues.OrderBy(q => q.Name))
            {
                var categoryId = MessageQueueCategories.MSMQPrivateQueue;
                var queueName = queue.Name;
                if (queue.MsmqQueueType == MsmqType.Public)
                {
                    categoryId = MessageQueueCategories.MSMQPublicQueue;
                }
                else if (queue.MsmqQueueType == MsmqType.System)
                {
                    categoryId = MessageQueueCategories.MSMQSystemQueue;
                    // System queue names recorded by EnumerateSystemQueues are changed back to
                    // friendly names, which TranslateQueueNameFromUserFriendlyToTechnical also
                    // accepts.
                    if (queueName == "DEADLETTER")
                    {
                        queueName = "Dead-letter";
                    }
                    else if (queueName == "JOURNAL")
                    {
                        queueName = "Journal";
                    }
                    else if (queueName == "DEADXACT")
                    {
                        queueName = "Transactional dead-letter";
                    }
                }

                var resource = new Resource
                {
                    CategoryId = categoryId,
                    ApplicationId = applicationId,
                    Name = queueName,
                    Description = queue.Path
                };

                // Queues whose evaluation failed skip all checks and report URLFailure with the
                // stored exception message.
                if (queue.Exception == null)
                {
                    // The limit is looked up by the friendly name, so a SpecificQueue for a system
                    // queue has to be configured under names such as "Dead-letter".
                    var limit = GetLimitForQueue(msmqOption, queueName);

                    resource.StatusCode = EvaluateQueue(queue, limit, out string logText);
                    resource.LogText = logText;

                    // Quota and size checks are skipped for system queues, which have no
                    // WMI-backed limits here.
                    if (queue.MsmqQueueType != MsmqType.System)
                    {
                        TestQuota(resource, queue, performanceDatas, limit);
                        TestQueueSizes(resource, queue, machineQuota, machineJournalQuota);
                    }
 
                    // The journal resource name is built from the type. Example: private queue
                    // "orders" gives "orders\Private_Journal$".
                    string temp_qname = "\\" + queue.MsmqQueueType.ToString() + "_Journal$";
                    if (queue.UseJournalQueue)
                    {             
                        var journalResource = new Resource
                        {
                            CategoryId = MessageQueueCategories.MSMQJournalQueue,
                            ApplicationId = applicationId,
                            Name = resource.Name + temp_qname,
                            Description = queue.Path
                        };

                        var journalQueue = new MsmqDetail
                        {
                            Name = queue.Name,
                            MsmqQueueType = queue.MsmqQueueType,
                            MinTimestamp = queue.JournalMinTimestamp,
                            QueueDepth = queue.JournalQueueDepth
                        };

                        var journalLimit = new QuotaTimeLimit
                        {
                            EvaluationType = limit.Journal.EvaluationType,
                            WarningQuota = limit.Journal.WarningQuota,
                            ErrorQuota = limit.Journal.ErrorQuota,
                            WarningTimeSpan = limit.WarningTimeSpan,
                            ErrorTimeSpan = limit.ErrorTimeSpan
                        };

                        // Journal age and depth are evaluated only in ErrorWarningChecking mode.
                        // Any other mode is switched to None.
                        if (journalLimit.EvaluationType != EvaluationType.None && journalLimit.EvaluationType != EvaluationType.ErrorWarningChecking)
                        {
                            journalLimit.EvaluationType = EvaluationType.None;
                        }

                        journalResource.StatusCode = EvaluateQueue(journalQueue, journalLimit, out logText);
                        journalResource.LogText = logText;
                   
                        if (queue.MsmqQueueType != MsmqType.System)
                        {
                            TestQuota(journalResource, queue, performanceDatas, limit);
                            TestQueueSizes(journalResource, queue, machineQuota, machineJournalQuota);
                        }

                        resources.Add(journalResource);
                    }
                    else
                    {
                        // Remote private queues report UseJournalQueue as false when it cannot be
                        // read. A Normal placeholder journal resource then explains that
                        // thresholds do not apply. IsRemoteServer has a value only for private
                        // queues.
                        if (queue.IsRemoteServer.HasValue && !queue.UseJournalQueue)
                        {
                            if (queue.IsRemoteServer.Value)
                            {
                                var journalResource = new Resource
                                {
                                    CategoryId = MessageQueueCategories.MSMQJournalQueue,
                                    ApplicationId = applicationId,
                                    Name = resource.Name + temp_qname,
                                    Description = queue.Path,
                                    StatusCode = ResourceStatusCode.Normal,
                                    LogText = "Threshold evaluation is not applicable on Remote Private queue journals"
                                };

                                resources.Add(journalResource);
                            }
                        }
                    }
                }
                else
                {
                    resource.StatusCode = ResourceStatusCode.URLFailure;
                    resource.LogText = queue.Exception.Message;
                }

                // The check covers resources added so far, including this queue's own journal
                // resource. When the name clashes, a suffixed unique name and a count come back,
                // and the Description records the original name.
                var name = GetUniqueNameAndCount(
                        // Map to the Name property of the list of recources
                        resources.Select(r => r.Name),
                        resource.Name,
                        out int count);

                if (name != null)
                {
                    resource.Description = string.Format("Original name is: {0}. The suffix [{1}] provide uniqueness. Resources must be unique, regardless of the casing.", resource.Name, count);
                    resource.Name = name;
                }

                resources.Add(resource);
            }
            return resources;
        }

        /// <summary>
        /// Adds warnings when a queue's configured size limit is inconsistent. For journal
        /// resources, the journal limit is compared with the queue limit and with the machine
        /// journal quota; for other resources, the queue limit is compared with the machine quota.
        /// Limits at or above 0xFFFFFFFF, including the long.MaxValue defaults, are skipped as
        /// unlimited.
        /// </summary>
        private static void TestQueueSizes(Resource resource, MsmqDetail queue, long machineMaxSize, long machineJournalMaxSize)
        {
            const long maxQueueSizeValue = 0x100000000 - 1;

            if (resource.CategoryId == MessageQueueCategories.MSMQJournalQueue)
            {
                if (queue.MaxJournalSizeInKBytes < maxQueueSizeValue)
                {
                    if (queue.MaxJournalSizeInKBytes > queue.MaxSizeInKBytes)
                    {
                        resource.LogText += " Max allowed journal queue size exceeds queue max size setting. Check for possible misconfiguration.";
                        resource.StatusCode = GetHighestStatusCode(resource.StatusCode, ResourceStatusCode.Warning);
                    }
                    if (queue.MaxJournalSizeInKBytes > machineJournalMaxSize)
                    {
                        resource.LogText += " Max allowed journal queue size exceeds machine's global max size setting. Check for possible misconfiguration.";
                        resource.StatusCode = GetHighestStatusCode(resource.StatusCode, ResourceStatusCode.Warning);
                    }
                }
            }
            else
            {
                if (queue.MaxSizeInKBytes < maxQueueSizeValue && queue.MaxSizeInKBytes > machineMaxSize)
                {
                    resource.LogText += " Max allowed queue size exceeds machine's global max size setting. Check for possible misconfiguration.";
                    resource.StatusCode = GetHighestStatusCode(resource.StatusCode, ResourceStatusCode.Warning);
                }

            }
        }

        /// <summary>
        /// Compares used space against a percentage of the maximum size. Error is checked first and
        /// returns at once, so only the more severe message is set. Example: 921,600 bytes is 900
        /// KB. With a 1000 KB maximum, error at 90 % gives 900, which is not exceeded; warning at
        /// 80 % gives 800, so the result is Warning.
        /// </summary>
        private static void TestQuota_Ex(out ResourceStatusCode StatusCode, out string LogText, long BytesinQueue, long MaxSizeInKBytes, QuotaTimeLimit limit)
        {
            StatusCode = ResourceStatusCode.Normal;
            LogText = string.Empty;

            if (BytesinQueue / 1024f > (limit.ErrorQuota / 100f) * MaxSizeInKBytes)
            {
                StatusCode = ResourceStatusCode.Error;
                LogText = " Quota exceeded, the allocated size is above the configured error threshold.";
                return;
            }

            if (BytesinQueue / 1024f > (limit.WarningQuota / 100f) * MaxSizeInKBytes)
            {
                StatusCode = ResourceStatusCode.Warning;
                LogText = " Quota exceeded, the allocated size is above the configured warning threshold.";
            }
        }

        /// <summary>
        /// We use Machine\Queue formatted name as key when matching against list of PerformanceData's. 
        /// Replace ' / ' with '\' as WMI uses '\' and we already have a '\' in the input to the method (machineName), so we 
        /// can simply rewrite and replace.
        /// </summary>
        private static PerformanceData GetPerformanceData(string machineName, string queueName, List<PerformanceData> performanceDatas)
        {

            // Example: server "srv01" with queue "private$ / orders" becomes the key
            // "srv01\private$\orders".
            var fullName = machineName + "\\" + queueName.Replace(" / ", "\\");

            // The first match wins. No match returns null and, in debug mode, logs every available
            // name to help diagnose mismatched keys.
            var result = performanceDatas.FirstOrDefault(p => Strings.Compare(p.Name, fullName, true));
            if (result == null)
            {
                LogDebug("Matched Performance Data is null from performanceDatas:" + string.Join(", ", performanceDatas.Select(x => x.Name)) + ". Queue: '" + queueName + "' on Server: '" + machineName + "'");
            }
            return result;
        }

        /// <summary>
        /// Debug output is written only when the global debug flag is on, which keeps the long name
        /// lists out of normal logs.
        /// </summary>
        private static void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                log.Debug(msg);
            }
        }

        /// <summary>
        /// Runs a fresh WMI query for a single lookup and matches it with the connection string as
        /// the machine part. Returns null when nothing matches or the query failed.
        /// </summary>
        private static PerformanceData GetPerformanceData(string queueName, string connectionString)
        {
            var performanceDatas = GetQueueUsageFromWMI(connectionString);
            var result = GetPerformanceData(connectionString, queueName, performanceDatas);

            return result;
        }

        /// <summary>
        /// Applies the quota thresholds from WMI byte counters. Journal resources use the journal
        /// thresholds, and only in ErrorWarningChecking mode. Other resources use the queue
        /// thresholds in ErrorChecking or ErrorWarningChecking mode. A stored quota-read exception
        /// becomes URLFailure, or extends an existing URLFailure message. Nothing happens without
        /// counters or when the queue has no WMI match.
        /// </summary>
        private static void TestQuota(Resource resource, MsmqDetail queue, List<PerformanceData> performanceData, MsmqQuotaTimeLimit limit)
        {
            if (performanceData != null)
            {
                if (queue.ExceptionQuota == null)
                {
                    var pd = GetPerformanceData(queue.Server, queue.Name, performanceData);

                    if (pd != null)
                    {
                        var statusCode = ResourceStatusCode.Normal;
                        var logText = string.Empty;

                        // If resource contains MSMQ Journal Queue we eval against the journal queue threshold instead.
                        if (resource.CategoryId == MessageQueueCategories.MSMQJournalQueue)
                        {
                            if (limit.Journal.EvaluationType == EvaluationType.ErrorWarningChecking)
                            {
                                var bytesInQueue = pd.BytesinJournalQueue;
                                var maxSizeInKBytes = queue.MaxJournalSizeInKBytes;

                                // Time spans are left unset, because TestQuota_Ex reads only the
                                // quota percentages.
                                var quotaTimeLimit = new QuotaTimeLimit
                                {
                                    EvaluationType = limit.Journal.EvaluationType,
                                    WarningLimit = limit.Journal.WarningLimit,
                                    ErrorLimit = limit.Journal.ErrorLimit,
                                    WarningQuota = limit.Journal.WarningQuota,
                                    ErrorQuota = limit.Journal.ErrorQuota,
                                };

                                TestQuota_Ex(out statusCode, out logText, bytesInQueue, maxSizeInKBytes, quotaTimeLimit);
                                resource.StatusCode = GetHighestStatusCode(resource.StatusCode, statusCode);
                                resource.LogText += logText;
                            }
                        }
                        else if (limit.EvaluationType == EvaluationType.ErrorWarningChecking || limit.EvaluationType == EvaluationType.ErrorChecking)
                        {
                            // Kontrolerar queue kvoten
                            TestQuota_Ex(out statusCode, out logText, pd.BytesinQueue, queue.MaxSizeInKBytes, limit);
                            resource.StatusCode = GetHighestStatusCode(resource.StatusCode, statusCode);
                            resource.LogText += logText;
                        }

                    }
                }
                else
                {
                    if (resource.StatusCode != ResourceStatusCode.URLFailure)
                    {
                        resource.StatusCode = ResourceStatusCode.URLFailure;
                        resource.LogText = "Quota evaluation failed (Quota evaluations can not be performed on remote queues, you must change the evaluation type if this is a remote queue). Error: " + queue.ExceptionQuota?.Message;
                    }
                    else
                    {
                        resource.LogText += " and can not evaluate quota thresholds, Error: " + queue.ExceptionQuota?.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Reads per-queue byte counts from the formatted MSMQ performance class on the server. Any
        /// connection, query or parse failure is logged and yields an empty list rather than an
        /// exception.
        /// </summary>
        private static List<PerformanceData> GetQueueUsageFromWMI(string serverName)
        {
            List<PerformanceData> result = new List<PerformanceData>();

            try
            {
                ManagementScope scope = null;

                var p = new ManagementPath(@"\\" + serverName + @"\root\cimv2");

                if (scope == null || scope.Path.Server != p.Server)
                {
                    scope = new ManagementScope(p);
                    scope.Connect();
                }
                else if (!scope.IsConnected)
                {
                    // If the Path hasn't changed, there is no need to establish a new connection.
                    scope = new ManagementScope(@"\\" + serverName + @"\root\cimv2");
                    scope.Connect();
                }

                ObjectQuery query = new ObjectQuery("SELECT Name,BytesinJournalQueue,BytesinQueue FROM Win32_PerfFormattedData_msmq_MSMQQueue");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                // ToList forces the WMI query to run inside the try block, so enumeration errors
                // are caught. A null counter value makes ToString throw and empties the whole
                // result.
                result = searcher.Get().Cast<ManagementObject>()
                    .Select(mo => new PerformanceData
                    {
                        Name = mo["Name"].ToString(),
                        BytesinJournalQueue = long.Parse(mo["BytesinJournalQueue"].ToString()),
                        BytesinQueue = long.Parse(mo["BytesinQueue"].ToString())
                    }).ToList();
            }
            catch (Exception ex)
            {
                log.Error("Failed to read MSMQ queue usage from WMI on server '" + serverName + "'", ex);
            }

            return result;
        }

        /// <summary>
        /// Evaluates a queue's oldest message age and its depth together against the limit, using
        /// queue-level wording for the log text.
        /// </summary>
        private static ResourceStatusCode EvaluateQueue(MsmqDetail queue, QuotaTimeLimit limit, out string logText)
        {
            const string thresholdForFirstMessage = "{0} the 1st message on the queue is older than the threshold of {1}";
            const string thresholdForQueueDepth = "{0} the queue depth is above the threshold value for {1} messages";

            return EvaluateMessages(limit, queue.MinTimestamp, queue.QueueDepth, out logText, thresholdForFirstMessage, thresholdForQueueDepth, limit.EvaluationType);
        }

        /// <summary>
        /// Returns the SpecificQueue whose name matches exactly, case included, or the global
        /// settings otherwise.
        /// </summary>
        private static MsmqQuotaTimeLimit GetLimitForQueue(MsmqOption settings, string name)
        {
            var specificQueue = settings.SpecificQueues.FirstOrDefault(q => string.Compare(q.Name, name, false) == 0);
            if (specificQueue != null)
            {
                return specificQueue;
            }

            return settings;
        }

        /// <summary>
        /// Peeks at the head message for up to one second, reading only its arrival time. An empty
        /// queue times out and returns DateTime.MaxValue. Access denied and other errors are logged
        /// and return null. Callers treat both values as "do not count depth".
        /// </summary>
        private static DateTime? MessageMinTimestamp(MessageQueue msmqQueue)
        {
            msmqQueue.MessageReadPropertyFilter = new MessagePropertyFilter()
            {
                AdministrationQueue = true,
                ArrivedTime = true,
                CorrelationId = false,
                Priority = false,
                ResponseQueue = false,
                SentTime = false,
                Body = false,
                Label = false,
                Id = false,
            };

            try
            {
                using (Message msmqMessage = msmqQueue.Peek(new TimeSpan(0, 0, 1)))
                {
                    return msmqMessage?.ArrivedTime ?? DateTime.MaxValue;
                }
            }
            catch (MessageQueueException exMSMQ) when (exMSMQ.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
            {
                return DateTime.MaxValue;
            }
            catch (MessageQueueException exMSMQ) when (exMSMQ.MessageQueueErrorCode == MessageQueueErrorCode.AccessDenied)
            {
                log.Error("Access denied to the queue.", exMSMQ);
                return null;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while peeking the message.", ex);
                return null;
            }
        }

        /// <summary>
        /// Counts messages by reading all of them with every property switched off. The filter
        /// replaces the queue's previous filter, and GetAllMessages still loads the full message
        /// array into memory.
        /// </summary>
        private static int MessageQueueDepth(MessageQueue queue)
        {
            queue.MessageReadPropertyFilter = new MessagePropertyFilter()
            {
                AdministrationQueue = false,
                ArrivedTime = false,
                CorrelationId = false,
                Priority = false,
                ResponseQueue = false,
                SentTime = false,
                Body = false,
                Label = false,
                Id = false,
            };
            return queue.GetAllMessages().Count();
        }

        /// <summary>
        /// Removes one message by id from the resolved queue or journal. A transactional queue is
        /// received in its own single-message transaction; otherwise the receive waits up to 30
        /// seconds. It returns true when the receive succeeds, and any failure from ReceiveById,
        /// such as a missing id, propagates to the caller.
        /// </summary>
        public static bool DeleteMessageFromQueue(string serverName, string categoryName, string queueName, bool isTransactional,
            string id, string tab, MsmqType type = MsmqType.None)
        {
            var queuepath = GetQueuePath(serverName, queueName, categoryName, true, tab, type);
            var queue = new MessageQueue(queuepath);
            if (isTransactional)
            {
                queue.ReceiveById(id, MessageQueueTransactionType.Single);
            }
            else
            {
                queue.ReceiveById(id, new TimeSpan(0, 0, 30));
            }

            return true;
        }
    }
}
