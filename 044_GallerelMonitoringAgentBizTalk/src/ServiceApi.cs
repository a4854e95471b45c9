/*
 * Groups suspended message instances by application, and within each application by error code and
 * by service. While doing so it tracks which single service has the most suspended instances,
 * using ref parameters passed down through the grouping calls. Suspend and terminate requests are
 * read from JSON and handed to an instance helper, and the helper's success and failure counts
 * become a status message in the response collection. It also looks up one message box service
 * instance with application and service-class filters, parses filter inputs with fallbacks instead
 * of exceptions, builds canned failure responses and returns a paged configuration overview.
 */
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        #region Suspended

        /// <summary>
        /// Builds one entry per application, with the largest application first. The three ref
        /// values carry the overall busiest service across every application, so the caller must
        /// seed maxCount, for example with 0. An empty input gives an empty list and leaves the ref
        /// values unchanged.
        /// </summary>
        private List<SuspendedInformationByApplication> ProcessApplicationData(List<SuspendedInstance> suspended, ref int maxCount, ref string maxName, ref string maxApp)
        {
            List<SuspendedInformationByApplication> result = new List<SuspendedInformationByApplication>();
            // Ordering by group count puts an application with 5 instances ahead of one with 3.
            // Groups with equal counts keep no defined order beyond what the sort yields.
            foreach (var byApp in from si in suspended group si by si.Application into g orderby g.Count() descending select g)
            {
                List<SuspendedInstancesInformation> info = CreateApplicationInfo(byApp, ref maxCount, ref maxName, ref maxApp);
                result.Add(new SuspendedInformationByApplication()
                {
                    Name = byApp.Key,
                    SuspendedInformation = info
                });
            }

            return result;
        }

        private List<SuspendedInstancesInformation> CreateApplicationInfo(IGrouping<string, SuspendedInstance> byApp, ref int maxCount, ref string maxName, ref string maxApp)
        {
            // The first entry is always the application-wide summary, and the error-code and
            // service entries follow it in that order. Min and Count are safe because a LINQ
            // grouping never has zero elements.
            var result = new List<SuspendedInstancesInformation>()
            {
                new SuspendedInstancesInformation()
                {
                    Title = "Suspended Instances",
                    Oldest = byApp.Min(s => s.CreationTime).ToIsoUtc(),
                    OldestUTC = byApp.Min(s => s.CreationTime).ToReadableUtc(),
                    Total = byApp.Count(),
                }
            };

            // Both helpers append to the same list, so swapping these two calls would swap the
            // order of the error-code and service sections.
            AddErrorCodeInfo(byApp, result);
            AddServiceInfo(byApp, result, ref maxCount, ref maxName, ref maxApp);
            return result;
        }

        private void AddErrorCodeInfo(IGrouping<string, SuspendedInstance> byApp, List<SuspendedInstancesInformation> info)
        {
            foreach (var errorCode in from si in byApp group si by si.ErrorCode into g orderby g.Count() descending select g)
            {
                info.Add(new SuspendedInstancesInformation
                {
                    Title = "By error code",
                    Oldest = errorCode.Min(s => s.CreationTime).ToIsoUtc(),
                    OldestUTC = errorCode.Min(s => s.CreationTime).ToReadableUtc(),
                    ErrorCode = errorCode.Key,
                    Total = errorCode.Count(),
                });
            }
        }

        private void AddServiceInfo(IGrouping<string, SuspendedInstance> byApp, List<SuspendedInstancesInformation> info, ref int maxCount, ref string maxName, ref string maxApp)
        {
            // The anonymous-type key groups by type and name together, so one name that appears
            // under two service types gives two separate entries.
            foreach (var service in from si in byApp group si by new { si.ServiceType, si.ServiceName } into g orderby g.Count() descending select g)
            {
                int count = service.Count();

                // Only a strictly greater count replaces the leader, so ties keep the first
                // service seen. With maxCount at 0 and two services of 4 each, the first one found
                // stays the maximum.
                if (count > maxCount)
                {
                    maxApp = byApp.Key;
                    maxName = service.Key.ServiceName;
                    maxCount = count;
                }

                var (serviceType, typeIcon) = GetServiceTypeDetails(service.Key.ServiceType);

                info.Add(new SuspendedInstancesInformation
                {
                    Title = "By service",
                    Oldest = service.Min(s => s.CreationTime).ToIsoUtc(),
                    OldestUTC = service.Min(s => s.CreationTime).ToReadableUtc(),
                    ServiceName = service.Key.ServiceName,
                    ServiceType = serviceType,
                    ServiceTypeIcon = typeIcon,
                    Total = count,
                });
            }
        }

        /// <summary>
        /// Maps each known service type to a display label and an icon class. Any other value is
        /// labelled "Unknown" but reuses the send-port icon.
        /// </summary>
        private static (string ServiceType, string Icon) GetServiceTypeDetails(SuspendedInstanceServiceType serviceType)
        {
            if (serviceType == SuspendedInstanceServiceType.SendPort)
            {
                return ("Send Port", "far fa-fw fa-sign-out"); 
            }

            if (serviceType == SuspendedInstanceServiceType.ReceivePort)
            {
                return ( "Receive Port", "far fa-fw fa-sign-in");
            }

            if (serviceType == SuspendedInstanceServiceType.Orchestration)
            {
                return ("Orchestration", "far fa-fw fa-sitemap");
            }
            
            return ("Unknown", "far fa-fw fa-sign-out");
        }

        #endregion


        #region Suspend/Terminate
        /// <summary>
        /// Validates the arguments and connection, reads the instance ids from the JSON payload,
        /// runs the suspend or terminate through InstanceHelper, and turns the resulting counts
        /// into a status message. If validation returns a response, that response is returned as is
        /// and nothing else runs.
        /// </summary>
        private ApiCollection SuspendTerminateInstances(
            string resourceName,
            string categoryName,
            string applicationName,
            string userIdentity,
            string data,
            string typeNameSingle,
            string typeNameMulti,
            bool suspend)
        {
            ApiCollection error = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (error != null)
            {
                return error;
            }

            // An application name that contains the placeholder marker is replaced with an empty
            // string. That empty name is what the helper receives and what appears in every
            // message.
            if (applicationName.IndexOf("Missing Application Name") > -1)
            {
                applicationName = string.Empty;
            }

            Collection collection = new Collection() { Items = new List<Item>() };
            ExecutedActionMessage executionStatus = new ExecutedActionMessage();
            // The status object is added to the collection before it is filled in. Because it is a
            // reference, the changes that UpdateStatus makes later still appear in the returned
            // collection.
            collection.Items.Add(new Item() { Data = executionStatus });
            // StatusOk starts as true, and UpdateStatus sets it to false for any failure and also
            // when no instances were affected.
            executionStatus.StatusOk = true;

            try
            {
                string comment = null;
                List<Guid> instanceIds;
                if (suspend)
                {
                    // A suspend payload must be a bare JSON array of GUIDs. A terminate payload is
                    // an object with InstanceIds and Comment. For suspend the comment stays null.
                    instanceIds = JsonConvert.DeserializeObject<List<Guid>>(data);
                }
                else
                {
                    MgmtInstanceComment terminate = JsonConvert.DeserializeObject<MgmtInstanceComment>(data);
                    instanceIds = terminate.InstanceIds;
                    comment = terminate.Comment;
                }

                IServiceSettings settings = _settings;
                // Settings are passed by ref through a local, so any reassignment made by the
                // helper changes the local and not the _settings field.
                InstanceHelper helper = new InstanceHelper(ref settings, _sourceManager);
                MultiActionCount count;
                if (suspend)
                {
                    count = helper.SuspendInstances(applicationName, instanceIds, userIdentity, comment);
                }
                else
                {
                    count = helper.TerminateInstances(applicationName, instanceIds, userIdentity, comment);
                }

                UpdateStatus(applicationName, executionStatus, count, typeNameSingle, typeNameMulti);
            }
            catch (Exception ex)
            {
                // Any exception lands here and produces a 500 response instead of the prepared
                // collection, including a malformed JSON payload and a failure inside the helper.
                executionStatus.Message = "There was a problem performing the " + typeNameSingle + " operation on instance(s) in the BizTalk application '" + applicationName + "'.";
                LogError(executionStatus.Message, ex);
                executionStatus.StatusOk = false;
                return Response_InternalServerError("500", "Exception", executionStatus.Message + ". Please review the diagnostics file for additional information.");
            }

            collection.Template = GetTemplate("Execute");
            return Response_Ok(collection);
        }

        /// <summary>
        /// Chooses the message and outcome from the two counts. With 3 succeeded and 1 failed,
        /// StatusOk becomes false and the mixed message is used. With 0 and 0, StatusOk is also
        /// false and the text says nothing was found.
        /// </summary>
        private static void UpdateStatus(string applicationName, ExecutedActionMessage status, MultiActionCount count, string typeNameSingle, string typeNameMulti)
        {
            if (count.SucceedCount > 0 && count.FailCount > 0)
            {
                status.StatusOk = false;
                status.Message = $"Failed to {typeNameSingle} {count.FailCount} suspended instance(s), but succeeded in {typeNameSingle} {count.SucceedCount} suspended instance(s) in BizTalk application '{applicationName}'.";
            }
            else if (count.SucceedCount > 0)
            {
                status.Message = $"{typeNameMulti} {count.SucceedCount} suspended instance(s) in BizTalk application '{applicationName}'.";
            }
            else if (count.FailCount > 0)
            {
                status.StatusOk = false;
                status.Message = $"Failed to {typeNameSingle} {count.FailCount} suspended instance(s) in BizTalk application '{applicationName}'.";
            }
            else
            {
                status.StatusOk = false;
                status.Message = "No suspended instances were found for " + typeNameSingle + " in BizTalk application '" + applicationName + "'.";
            }
        }

        /// <summary>
        /// Scans every service instance that the operations object returns and gives back the first
        /// MessageBoxServiceInstance that matches, or null if none matches. The cost grows with the
        /// total number of instances, not with the number that match.
        /// </summary>
        private static MessageBoxServiceInstance GetServiceInstance(BizTalkOperations ops, string bizTalkApplicationName, Guid serviceInstanceId, string resourceName)
        {
            foreach (object instance in ops.GetServiceInstances())
            {
                if (instance is MessageBoxServiceInstance msi && MatchesServiceInstance(msi, bizTalkApplicationName, serviceInstanceId, resourceName))
                {
                    return msi;
                }
            }

            return null;
        }

        private static bool MatchesServiceInstance(MessageBoxServiceInstance msi, string bizTalkApplicationName, Guid serviceInstanceId, string resourceName)
        {
            // The id check comes first, so every other rule applies only to the one instance with
            // the requested id.
            if (msi.ID != serviceInstanceId)
            {
                return false;
            }

            // An empty application name, or one that contains "BizTalk Group", matches the id in
            // any application and with any service class.
            if (string.IsNullOrWhiteSpace(bizTalkApplicationName) || bizTalkApplicationName.Contains("BizTalk Group"))
            {
                return true;
            }

            if (msi.Application != bizTalkApplicationName)
            {
                return false;
            }

            // resourceName is dereferenced only here, after the application check, so it must be
            // non-null whenever a specific application name is given. This resource name accepts
            // every service class.
            if (resourceName.Equals("Suspended instance(s) (not resumable)"))
            {
                return true;
            }

            // In all other cases only messaging, orchestration and isolated-adapter instances
            // count as a match.
            return IsValidServiceClass(msi.Class);
        }

        private static bool IsValidServiceClass(ServiceClass serviceClass)
        {
            return serviceClass == ServiceClass.Messaging
                   || serviceClass == ServiceClass.Orchestration
                   || serviceClass == ServiceClass.IsolatedAdapter;
        }
        
        #endregion

        #region Misc

        /// <summary>
        /// Parses a comma-separated list of ids. int.Parse accepts spaces around a number, so "1,
        /// 2" gives [1, 2]. A single bad token, as in "1,x", discards the whole list and returns an
        /// empty one, which means no reason filter.
        /// </summary>
        private List<int> TryParseReasonsIds(string reasonsIds)
        {
            if (string.IsNullOrEmpty(reasonsIds))
            {
                return new List<int>();
            }

            try
            {
                return reasonsIds.Split(',').Select(int.Parse).ToList();
            }
            catch (Exception ex)
            {
                LogError("Failed to get the selected reasons to filter on. All reasons are listed", ex);
                return new List<int>();
            }
        }

        private DateTime TryParseFilterDateTime(string dateTime)
        {
            try
            {
                // The string is parsed with the invariant culture and converted to UTC. A value of
                // 14:00 with a +02:00 offset becomes 12:00 UTC. A value without an offset is
                // treated as the server's local time.
                if (DateTimeOffset.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset d))
                {
                    return d.UtcDateTime;
                }
            }
            catch (Exception ex)
            {
                LogError("Encountered an error while trying to parse Date time search.", ex);
            }

            // DateTime.MinValue is the result for null, empty or unparsable input, so the caller
            // receives a value instead of an exception.
            return DateTime.MinValue;
        }

        private ApiCollection Response_MonitorAgentDatabase_NoConnection()
        {
            return Response_FromMessage("There is a problem establishing a connection with the Monitor Agent database. Please contact the System Administrator to resolve this issue");
        }

        private ApiCollection Response_MonitorAgentDatabase_NotActivated()
        {
            return Response_FromMessage("You cannot use this feature as there is no configuration to use the Monitor Agent database. Contact the System Administrator to resolve this issue");
        }

        private ApiCollection Response_BadInput()
        {
            return Response_FromMessage("There is a problem with the input data");
        }

        /// <summary>
        /// Shared by the three canned failures. The response is built with Response_Ok and the
        /// "Exception" template, while StatusOk inside the payload is false, so callers must read
        /// the payload to detect the failure.
        /// </summary>
        private ApiCollection Response_FromMessage(string message)
        {
            Collection collection = new Collection() { Items = [] };
            ExecutedActionMessage executionStatus = new ExecutedActionMessage();
            collection.Items.Add(new Item() { Data = executionStatus });
            executionStatus.Message = message;
            executionStatus.StatusOk = false;
            collection.Template = GetTemplate("Exception");
            return Response_Ok(collection);
        }

        /// <summary>
        /// Page numbers start at 1 and each page holds 20 rows. The total count and the rows for
        /// the current page are fetched in two separate calls, and the pagination is built from the
        /// total.
        /// </summary>
        private object GetBizTalkConfigurationOverview(int page = 1)
        {
            IServiceSettings settings = _settings;

            int maxNumberOfRows = 20;

            var hostHelper = new HostHelper(ref settings, _sourceManager);

            var overviewCount = hostHelper.GetBizTalkConfigurationOverviewCount();
            var items = hostHelper.GetBizTalkConfigurationOverview(page, maxNumberOfRows);

            PaginationViewModel pagination = new PaginationViewModel(overviewCount, page, maxNumberOfRows);
            pagination.GeneratePages();

            BizTalkGroup group = _sourceManager.Connector.GetGroupInformation();

            // The result is returned as an anonymous object for the view. AuditIsOperational is
            // true only when the Monitor Agent database is in use and auditing is enabled.
            return new
            {
                GroupName = group.FullName,
                ApplicationName = group.Name,
                EnvironmentName = _settings.Environment,
                CategoryName = "Health Check",
                AuditIsOperational = _settings.UseMonitorAgentDatabase && _settings.AuditIsEnabled,
                BizTalkOverview = items,
                Pagination = pagination
            };
        }

        #endregion
    }
}
