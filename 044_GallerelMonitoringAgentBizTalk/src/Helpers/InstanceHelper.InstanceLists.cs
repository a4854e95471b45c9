/*
 * Reads service instances from the message box through BizTalkOperations and narrows them by
 * status, application and, optionally, service type. It then sorts them by creation time, cuts out
 * one page and converts each into a ServiceInstance view model with a masked URI and a decorated
 * error code. The filter methods return deferred queries that run only when
 * SortAndPaginateInstances materializes them, and ClampPage keeps the requested page in range.
 * ExpandDetailsButton loads one instance by id and validates it before copying its fields. It then
 * walks the instance's messages oldest first to collect context, message types, activity and
 * interchange ids and up to 1024 characters of the first body part, and finally attaches operator
 * comments when the agent database is enabled and reachable.
 */
using Newtonsoft.Json;

using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.Models;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    using BizTalk = Microsoft.BizTalk.Operations;

    /// <summary>
    /// Instance helper
    /// </summary>
    public partial class InstanceHelper : BaseHelper
    {
        /// <summary>
        /// Applies the resource and service-type filter to a flat instance list.
        /// </summary>
        private static IEnumerable<BizTalk.MessageBoxServiceInstance> FilterInstancesByResourceType(
            System.Collections.Generic.List<BizTalk.MessageBoxServiceInstance> serviceInstancesList,
            string resourceName,
            string applicationName)
        {
            // An empty or null application name becomes null, so the filters below then match only
            // instances whose Application is null. A non-empty name must equal Application
            // exactly, because == on strings compares ordinally.
            string appFilter = string.IsNullOrEmpty(applicationName) ? null : applicationName;

            // resourceName must not be null, because calling Equals on it would throw. Each branch
            // returns a deferred Where query over the list, so nothing is evaluated until the
            // caller enumerates the result.
            if (resourceName.Equals("Active instance(s)"))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.Active &&
                    msi.Application == appFilter);
            }

            // Status is compared by its raw value 256, the same value GetStatusName labels
            // "Scheduled".
            if (Strings.Compare(resourceName, "Scheduled instance(s)", true))
            {
                return serviceInstancesList.Where(msi =>
                    (int)msi.InstanceStatus == 256 &&
                    msi.Application == appFilter);     // Scheduled
            }

            if (Strings.Compare(resourceName, "Ready to run instance(s)", true))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.ReadyToRun &&
                    msi.Application == appFilter);
            }

            // Dehydrated instances are split by service class: orchestrations are counted here,
            // and every other class falls under the retrying branch below.
            if (Strings.Compare(resourceName, "Dehydrated orchestration instance(s)", true))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.Dehydrated &&
                    msi.Class == BizTalk.ServiceClass.Orchestration &&
                    msi.Application == appFilter);
            }

            if (Strings.Compare(resourceName, "Retrying instance(s)", true))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.Dehydrated &&
                    msi.Class != BizTalk.ServiceClass.Orchestration &&
                    msi.Application == appFilter);
            }

            // A resource name that matches none of the branches yields an empty sequence rather
            // than an error, so callers simply see zero instances.
            return Enumerable.Empty<BizTalk.MessageBoxServiceInstance>();
        }

        /// <summary>
        /// Applies the resource name filter combined with a specific service-type filter.
        /// </summary>
        private static IEnumerable<BizTalk.MessageBoxServiceInstance> FilterInstancesByResourceAndService(
            System.Collections.Generic.List<BizTalk.MessageBoxServiceInstance> serviceInstancesList,
            string resourceName,
            string applicationName,
            Guid serviceTypeId)
        {
            // Same application rule as in FilterInstancesByResourceType: empty becomes null, and
            // then only instances with a null Application match.
            string appFilter = string.IsNullOrEmpty(applicationName) ? null : applicationName;

            // Each branch adds an exact ServiceTypeID match to the status and application test.
            // Guid.Empty therefore matches only instances whose ServiceTypeID is itself empty.
            if (resourceName.Equals("Active instance(s)"))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.Active &&
                    msi.ServiceTypeID == serviceTypeId &&
                    msi.Application == appFilter);
            }

            if (Strings.Compare(resourceName, "Scheduled instance(s)"))
            {
                return serviceInstancesList.Where(msi =>
                    (int)msi.InstanceStatus == 256 &&
                    msi.ServiceTypeID == serviceTypeId &&
                    msi.Application == appFilter);   // Scheduled
            }

            if (Strings.Compare(resourceName, "Ready to run instance(s)"))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.ReadyToRun &&
                    msi.ServiceTypeID == serviceTypeId &&
                    msi.Application == appFilter);
            }

            if (Strings.Compare(resourceName, "Dehydrated orchestration instance(s)"))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.Dehydrated &&
                    msi.Class == BizTalk.ServiceClass.Orchestration &&
                    msi.ServiceTypeID == serviceTypeId &&
                    msi.Application == appFilter);
            }

            if (Strings.Compare(resourceName, "Retrying instance(s)"))
            {
                return serviceInstancesList.Where(msi =>
                    msi.InstanceStatus == BizTalk.InstanceStatus.Dehydrated &&
                    msi.Class != BizTalk.ServiceClass.Orchestration &&
                    msi.ServiceTypeID == serviceTypeId &&
                    msi.Application == appFilter);
            }

            // Unmatched resource names give an empty sequence here as well.
            return Enumerable.Empty<BizTalk.MessageBoxServiceInstance>();
        }

        /// <summary>
        /// Sorts instances by creation time and returns a single page of items.
        /// An out-of-range page number is clamped to the last valid page;
        /// totalNumberOfItemsAvailable is the count before paging.
        /// </summary>
        internal static IEnumerable<BizTalk.MessageBoxServiceInstance> SortAndPaginateInstances(
            IEnumerable<BizTalk.MessageBoxServiceInstance> instancesList,
            int numberOfItems,
            int page,
            bool oldestFirst,
            out int totalNumberOfItemsAvailable)
        {
            // Sorting followed by ToList runs the deferred filter query exactly once, and counting
            // and paging then work on the materialized list. OrderBy is stable, so instances with
            // equal creation times keep their input order.
            var sorted = (oldestFirst
                    ? instancesList.OrderBy(i => i.CreationTime)
                    : instancesList.OrderByDescending(i => i.CreationTime))
                .ToList();

            totalNumberOfItemsAvailable = sorted.Count;

            // Example: with 45 items and numberOfItems 20, page 5 is clamped to page 3, and
            // Skip(40).Take(20) returns the last 5 items.
            page = ClampPage(page, numberOfItems, totalNumberOfItemsAvailable);

            return sorted.Skip((page - 1) * numberOfItems).Take(numberOfItems);
        }

        /// <summary>
        /// Clamps a 1-based page number into [1, totalPages] (totalPages minimum 1) so an
        /// out-of-range browser page still yields the last valid page instead of an empty list.
        /// </summary>
        internal static int ClampPage(int page, int pageSize, int total)
        {
            // Integer ceiling division: total 45 and pageSize 20 give (45 + 19) / 20 = 3 pages. A
            // total of 0 gives 0, which is raised to 1 so a valid page number always comes back.
            // pageSize must be greater than zero because it is the divisor.
            int totalPages = Math.Max(1, (total + pageSize - 1) / pageSize);
            // A page of 0 or below becomes 1, a page past the end becomes totalPages, and any page
            // in between is kept.
            return Math.Min(Math.Max(page, 1), totalPages);
        }

        /// <summary>
        /// Converts sorted BizTalk service instances into Gallerel ServiceInstance view models.
        /// </summary>
        private List<ServiceInstance> BuildServiceInstanceList(IEnumerable<BizTalk.MessageBoxServiceInstance> sortedInstances)
        {
            var instances = new List<ServiceInstance>();
            // Index is the zero-based position within the page that was passed in, not within the
            // whole filtered result.
            int index = 0;

            foreach (var msi in sortedInstances)
            {
                var serviceInstance = ConvertForManageInstances(msi);
                serviceInstance.Index = index++;
                instances.Add(serviceInstance);
            }

            return instances;
        }

        internal ServiceInstance ConvertForManageInstances(BizTalk.MessageBoxServiceInstance msi)
        {
            // Starts from the shared field mapping and then adds the list-only fields below.
            var serviceInstance = ConvertMessageBoxServiceInstanceToGallerelServiceInstance(msi);

            serviceInstance.HostName = msi.HostName;
            // Falls back to the error processing server when no current processing server is set,
            // whether it is null or empty.
            serviceInstance.ProcessingServer = string.IsNullOrEmpty(msi.CurrentProcessingServer) ? msi.ErrorProcessingServer : msi.CurrentProcessingServer;
            serviceInstance.Adapter = msi.Adapter;
            // The URI passes through CredentialMasker before it reaches the view model.
            serviceInstance.ServiceURI = CredentialMasker.Mask(msi.URI);
            serviceInstance.ErrorCode = AddErrorCodeShortDescription(msi.ErrorCode);
            // When there is no pending operation, PendingJob is an empty string; any other value
            // shows its enum name.
            serviceInstance.PendingJob = msi.PendingOperation == BizTalk.PendingOperationType.None ? string.Empty : msi.PendingOperation.ToString();
            
            return serviceInstance;
        }

        internal static DateTime NextServiceWindowStart(TimeSpan windowStart, DateTime now)
        {
            // Combines the date of now with the window's time of day, and returns the next day's
            // occurrence when that moment is not later than now. Example: with a window of 02:00,
            // a now of 01:30 gives today at 02:00, while a now of 02:00 or 03:00 gives tomorrow at
            // 02:00, because the test is strictly greater.
            var today = now.Date.Add(windowStart);
            return today > now ? today : today.AddDays(1);
        }

        internal System.Collections.Generic.List<BizTalk.MessageBoxServiceInstance> GetAllServiceInstancesList()
        {
            var serviceInstancesList = new System.Collections.Generic.List<BizTalk.MessageBoxServiceInstance>();
            // Only the server and the database name are taken from the configured connection
            // string; no other setting in it is passed to BizTalkOperations.
            var connectionStringBuilder = new SqlConnectionStringBuilder(this._settings.ConnectionString);

            // The operations object is disposed when this block ends, which is after the list has
            // been fully built.
            using (var operations = new BizTalk.BizTalkOperations(connectionStringBuilder.DataSource, connectionStringBuilder.InitialCatalog))
            {
                var instances = operations.GetServiceInstances();

                // A null result leaves the list empty, so this method never returns null.
                if (instances != null)
                {
                    try
                    {
                        // Cast plus ToList enumerates the whole collection here, so any failure
                        // while reading instances surfaces inside this try block.
                        serviceInstancesList = instances.Cast<BizTalk.MessageBoxServiceInstance>().ToList();
                    }
                    catch (Exception ex)
                    {
                        LogError("Missing rights to access suspended service instances! Check the prerequisites", ex);
                        // throw; rethrows the original exception with its stack trace after
                        // logging, so callers still see the failure.
                        throw;
                    }
                }
            }
            return serviceInstancesList;
        }

        public static string AddErrorCodeShortDescription(string errorCode)
        {
            // Null or empty codes are returned unchanged, without any formatting.
            if (string.IsNullOrEmpty(errorCode))
            {
                return errorCode;
            }

            // With the default format "{0}", the code itself comes back when no row matches.
            string errorCodeDescription = "{0}";
            // errorShortDescription is read as a two-column table, so Length / 2 is its row count;
            // column 1 holds the code and column 0 a format string. The loop does not stop on a
            // hit, so the last matching row wins.
            for (int i = 0; i < errorShortDescription.Length / 2; i++)
            {
                // Codes are matched case-insensitively using ordinal rules.
                if (String.Compare(errorShortDescription[i, 1], errorCode, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    errorCodeDescription = errorShortDescription[i, 0];
                }

            }

            // The chosen format receives the code as argument {0}, so a format without {0} yields
            // its own text alone.
            string errorCodeFormated = String.Format(CultureInfo.CurrentUICulture, errorCodeDescription, errorCode);
            return errorCodeFormated;
        }

        private ServiceInstance ConvertMessageBoxServiceInstanceToGallerelServiceInstance(BizTalk.MessageBoxServiceInstance msi)
        {
            // Shared mapping used by the list view. Times are converted to UTC here, whereas
            // message times in the detail view are converted to local time.
            var serviceInstance = new ServiceInstance
            {
                Status = GetStatusName(msi.InstanceStatus),
                CreationDateTime = msi.CreationTime.ToUniversalTime(), // Force Times to be UTC, so we can convert them in the browser to locale times
                SuspendDateTime = msi.SuspendTime.ToUniversalTime(), // Force Times to be UTC, so we can convert them in the browser to locale times
                ServiceName = msi.ServiceType,
                ErrorDescription = msi.ErrorDescription,
                ErrorCategory = msi.ErrorCategory,
                ServiceClass = GetServiceClassName(msi.Class),
                InstanceId = msi.ID,
                UseMonitorAgentDatabase = this._settings.UseMonitorAgentDatabase,
                VisibleBody = this._settings.SuspendedMessagesBodyVisibility,
                VisibleContext = this._settings.SuspendedMessagesContextVisibility
            };

            return serviceInstance;
        }

        /// <summary>
        /// Expand Details Button
        /// </summary>
        public ServiceInstance ExpandDetailsButton(Guid instanceId, string applicationName)
        {
            // Same server and database extraction as in GetAllServiceInstancesList, but through
            // the Microsoft.Data.SqlClient builder.
            var connectionStringBuilder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(this._settings.ConnectionString);

            // Messages and their body streams are read inside this block, so everything taken from
            // msi is copied before the operations object is disposed.
            using (var operations = new BizTalk.BizTalkOperations(connectionStringBuilder.DataSource, connectionStringBuilder.InitialCatalog))
            {
                var msi = operations.GetServiceInstance(instanceId);
                // Validation runs first, so a missing instance throws before any mapping touches
                // msi.
                ValidateServiceInstance(msi, instanceId, applicationName);
                
                var serviceInstance = CreateServiceInstanceFromMessageBox(msi);
                // Failures while reading messages are logged inside this call and do not stop the
                // comments from loading or the instance from being returned.
                PopulateMessagesForServiceInstance(serviceInstance, msi, applicationName);
                LoadCommentsForServiceInstance(serviceInstance);
                
                return serviceInstance;
            }
        }

        private static void ValidateServiceInstance(BizTalk.MessageBoxServiceInstance msi, Guid instanceId, string applicationName)
        {
            if (msi == null)
            {
                throw new InvalidOperationException($"There is a problem fetching the Suspended instance: '{instanceId}' in Application: '{applicationName}'");
            }
        }

        /// <summary>
        /// Unlike ConvertForManageInstances, this mapping always takes ProcessingServer from the
        /// error processing server and never sets PendingJob or Index.
        /// </summary>
        private ServiceInstance CreateServiceInstanceFromMessageBox(BizTalk.MessageBoxServiceInstance msi)
        {
            return new ServiceInstance
            {
                UseMonitorAgentDatabase = this._settings.UseMonitorAgentDatabase,
                VisibleBody = this._settings.SuspendedMessagesBodyVisibility,
                VisibleContext = this._settings.SuspendedMessagesContextVisibility,
                Status = GetStatusName(msi.InstanceStatus),
                SuspendDateTime = msi.SuspendTime.ToUniversalTime(), // Force Times to be UTC, so we can convert them in the browser to locale times
                CreationDateTime = msi.CreationTime.ToUniversalTime(), // Force Times to be UTC, so we can convert them in the browser to locale times
                ServiceClass = GetServiceClassName(msi.Class),
                InstanceId = msi.ID,
                ProcessingServer = msi.ErrorProcessingServer,
                Adapter = msi.Adapter,
                HostName = msi.HostName,
                ErrorCode = AddErrorCodeShortDescription(msi.ErrorCode),
                ErrorDescription = msi.ErrorDescription,
                ErrorCategory = msi.ErrorCategory,
                ServiceName = msi.ServiceType,
                ServiceURI = CredentialMasker.Mask(msi.URI)
            };
        }

        private void PopulateMessagesForServiceInstance(ServiceInstance serviceInstance, BizTalk.MessageBoxServiceInstance msi, string applicationName)
        {
            // A null message collection is only logged at debug level, and the instance is still
            // returned without messages.
            if (msi.Messages == null)
            {
                LogDebug($"No Messages (payloads) for suspended instance: '{msi.ID}' in Application: '{applicationName}'");
                return;
            }

            // Any exception is logged and swallowed. Messages added before the failure stay on the
            // instance, so the detail view can show a partial list.
            try
            {
                var messages = PrepareMessagesList(msi.Messages);
                this.ProcessMessagesForServiceInstance(serviceInstance, messages);
            }
            catch (Exception ex)
            {
                LogError($"There is a problem to populate the messages list for the suspended instance: '{msi.ID}' in Application: '{applicationName}'", ex);
            }
        }

        private static List<BizTalk.BizTalkMessage> PrepareMessagesList(System.Collections.IEnumerable messages)
        {
            var messagesList = messages.Cast<BizTalk.BizTalkMessage>().ToList();
            // Orders messages oldest first. List.Sort is not stable, so messages with equal
            // creation times may come out in either order.
            messagesList.Sort((a, b) => a.CreationTime.CompareTo(b.CreationTime));
            return messagesList;
        }

        private void ProcessMessagesForServiceInstance(ServiceInstance serviceInstance, List<BizTalk.BizTalkMessage> messages)
        {
            // Message numbering is one-based, unlike the zero-based Index of the list view.
            int messageIndex = 1;
            foreach (BizTalk.BizTalkMessage msg in messages)
            {
                var message = this.CreateMessageFromBizTalkMessage(msg, serviceInstance, messageIndex);
                serviceInstance.Messages.Add(message);
                messageIndex++;
            }
        }

        private Message CreateMessageFromBizTalkMessage(BizTalk.BizTalkMessage msg, ServiceInstance serviceInstance, int messageIndex)
        {
            var message = new Message();

            // Context is read first, then the instance identities are updated, and the body and
            // parts are read last.
            SetMessageBasicProperties(message, msg, messageIndex);
            this.SetMessageContext(message, msg);
            UpdateServiceInstanceIdentities(serviceInstance, msg);
            SetMessageBody(message, msg);
            message.Parts = this.GetAllParts(msg);

            return message;
        }

        private static void SetMessageBasicProperties(Message message, BizTalk.BizTalkMessage msg, int messageIndex)
        {
            // IsConsumed is only ever set to true here; for any other status it keeps the value a
            // new Message starts with.
            if (msg.MessageStatus == BizTalk.MessageStatus.Consumed)
            {
                message.IsConsumed = true;
            }

            // A null message type shows as "N/A" on the message, but
            // UpdateServiceInstanceIdentities checks the raw value, so "N/A" never enters
            // MessageTypes.
            message.MessageType = msg.MessageType ?? "N/A";
            message.CreationTimeDateTime = msg.CreationTime.ToLocalTime(); // Force Message Times to be LOCAL, so the user can use the time anywhere in the GUI!
            message.MessageId = msg.MessageID;
            message.MessageIndex = messageIndex;
        }

        private void SetMessageContext(Message message, BizTalk.BizTalkMessage msg)
        {
            var context = GetContextFromMessage(msg, this._settings);
            // Context properties are ordered by their Property value, using the default comparer,
            // before being stored.
            message.Context = context.OrderBy(cp => cp.Property).ToList();
        }

        private static void UpdateServiceInstanceIdentities(ServiceInstance serviceInstance, BizTalk.BizTalkMessage msg)
        {
            if (!string.IsNullOrEmpty(msg.MessageType))
            {
                // Each non-empty type is added once per message, with no duplicate check here.
                serviceInstance.MessageTypes.Add(msg.MessageType);
            }

            // Both setters run for every message in creation order, so a later message with a
            // valid id overwrites an earlier one.
            TrySetActivityIdentity(serviceInstance, msg);
            TrySetLocalInterchangeId(serviceInstance, msg);
        }

        private static void TrySetActivityIdentity(ServiceInstance serviceInstance, BizTalk.BizTalkMessage msg)
        {
            var activityIdentityValue = msg.Context.Read("ActivityIdentity", "http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties");
            // Interpolation turns a null context value into an empty string, which fails TryParse.
            // A parsed Guid.Empty is also ignored, so an empty value never overwrites an earlier
            // valid one.
            if (Guid.TryParse($"{activityIdentityValue}", out Guid activityIdentity) && activityIdentity != Guid.Empty)
            {
                serviceInstance.ActivityIdentity = activityIdentity;
            }
        }

        private static void TrySetLocalInterchangeId(ServiceInstance serviceInstance, BizTalk.BizTalkMessage msg)
        {
            var interchangeIdValue = msg.Context.Read("InterchangeID", "http://schemas.microsoft.com/BizTalk/2003/system-properties");
            // Same parsing rule as for the activity identity: null, unparsable or empty values
            // leave LocalInterchangeId untouched.
            if (Guid.TryParse($"{interchangeIdValue}", out Guid interchangeId) && interchangeId != Guid.Empty)
            {
                serviceInstance.LocalInterchangeId = interchangeId;
            }
        }

        private static void SetMessageBody(Message message, BizTalk.BizTalkMessage msg)
        {
            using (var ms = GetPartOneBodyFromMessage(msg))
            {
                // When there is no first body part, FirstBodyPart and Partial are left unset.
                if (ms == null)
                {
                    return;
                }

                // Partial marks bodies longer than 1024 bytes, because at most 1024 characters are
                // read below.
                message.Partial = ms.Length > 1024;
                int bufferSize = DetermineBufferSize(ms.Length);
                message.FirstBodyPart = ReadMessageBodyPart(ms, bufferSize);
            }
        }

        private static int DetermineBufferSize(long streamLength)
        {
            // Example: a 300-byte stream gives a 300-character buffer, and a 5000-byte stream
            // gives 1024. A length of -1 also falls back to 1024.
            return (streamLength <= 1024) && (streamLength > 0) 
                ? Convert.ToInt32(streamLength) 
                : 1024;
        }

        private static string ReadMessageBodyPart(MemoryStream ms, int bufferSize)
        {
            char[] buffer = new char[bufferSize];
            int length;
            
            // The reader starts as UTF-8 but switches encoding when a byte order mark names
            // another one. Disposing the reader also disposes the memory stream.
            using (var sr = new StreamReader(ms, Encoding.UTF8, true, bufferSize))
            {
                // A single Read call fills at most bufferSize characters and may return fewer, for
                // example when multi-byte characters make the text shorter than its byte length.
                length = sr.Read(buffer, 0, bufferSize);
            }

            // Only the characters actually read are kept, and trailing NUL characters are then
            // trimmed.
            return new string(buffer.Take(length).ToArray()).TrimEnd('\0');
        }

        private void LoadCommentsForServiceInstance(ServiceInstance serviceInstance)
        {
            // Comments are skipped when the agent database is disabled, when no data access object
            // exists, or when it reports that it cannot connect; the instance is then returned
            // without comments.
            if (!this._settings.UseMonitorAgentDatabase || this._commentsDataAccess == null || !this._commentsDataAccess.CanConnect)
            {
                return;
            }

            // The async query is waited on synchronously. GetAwaiter().GetResult() rethrows the
            // original exception rather than an AggregateException, and nothing here catches it.
            serviceInstance.Comments = this._commentsDataAccess
                .SelectBySuspendedInstanceAsync(serviceInstance.InstanceId, this._settings.SqlCommandTimeoutSeconds)
                .GetAwaiter()
                .GetResult();

            // CommentsCount is only set when the query returned a list.
            if (serviceInstance.Comments != null)
            {
                serviceInstance.CommentsCount = serviceInstance.Comments.Count;
            }
        }

        private static string GetStatusName(BizTalk.InstanceStatus instanceStatus)
        {
            // Any status value not listed maps to an empty string; the cast values 128, 256 and
            // 512 carry the labels written next to them.
            return instanceStatus switch
            {
                BizTalk.InstanceStatus.Suspended => "Suspended (resumable)",
                BizTalk.InstanceStatus.SuspendedNotResumable => "Suspended (not resumable)",
                BizTalk.InstanceStatus.ReadyToRun => "Ready To Run",
                BizTalk.InstanceStatus.Active => "Active",
                BizTalk.InstanceStatus.Dehydrated => "Dehydrated",
                (BizTalk.InstanceStatus)128 => "Terminated",
                (BizTalk.InstanceStatus)256 => "Scheduled",
                (BizTalk.InstanceStatus)512 => "Completed",
                BizTalk.InstanceStatus.None => "None",
                _ => string.Empty
            };
        }

        private static string GetServiceClassName(BizTalk.ServiceClass serviceClass)
        {
            // Any class value not listed maps to an empty string; the cast value 16 carries the
            // label "Caching Service".
            return serviceClass switch
            {
                BizTalk.ServiceClass.Messaging => "Messaging",
                BizTalk.ServiceClass.Orchestration => "Orchestration",
                BizTalk.ServiceClass.IsolatedAdapter => "Isolated Adapter",
                BizTalk.ServiceClass.RoutingFailure => "Routing Failure",
                BizTalk.ServiceClass.Tracking => "Tracking",
                (BizTalk.ServiceClass)16 => "Caching Service",
                BizTalk.ServiceClass.MSMQT => "MSMQT",
                BizTalk.ServiceClass.None => "None",
                _ => string.Empty
            };
        }
    }
}
