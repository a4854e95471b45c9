/*
 * Implements the operator endpoints for BizTalk message-processing instances, as one partial piece
 * of the ServiceApi class. Every public endpoint first calls ValidateArgsAndConnection and returns
 * its result if it is non-null. Action endpoints then build an InstanceHelper from the shared
 * settings and source manager, run the action, and wrap an ExecutedActionMessage through
 * Response_FromStatus. Listing endpoints build a paging view model, place it as the single Item of
 * a Collection with named templates, and return Response_Ok. Their failures are logged and
 * returned as a 500 response. Comments and resume history need UseMonitorAgentDatabase and use the
 * agent's own database instead of BizTalk.
 */
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;
using Newtonsoft.Json;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi : ServiceApiBase, IBizTalkContract
    {
        /// <summary>
        /// Stores one operator comment against a suspended instance. The body is a JSON
        /// MgmtInstanceComment, and only the first entry of its InstanceIds receives the comment.
        /// An empty id list makes the indexer throw, and this method has no try/catch, so that
        /// exception, like a JSON error, leaves the method.
        /// </summary>
        public ApiCollection AddComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;

            // Comments are stored only in the agent database, so the request is refused before the
            // body is parsed when that database is off.
            if (!_settings.UseMonitorAgentDatabase)
                return Response_MonitorAgentDatabase_NotActivated();


            var incommingData = JsonConvert.DeserializeObject<MgmtInstanceComment>(data);

            var comment = new Comment
            {
                SuspendedInstanceId = incommingData.InstanceIds[0],
                CreatedBy = userIdentity, // Set created by
                Text = incommingData.Comment
            };

            // InstanceHelper takes the settings by ref, so the field is copied into a local of the
            // interface type that can be passed that way.
            IServiceSettings settings = _settings;
            var helper = new InstanceHelper(ref settings, _sourceManager);
            helper.AddComment(comment);

            // The status is always OK here, because reaching this line means AddComment returned
            // without throwing.
            var actionResult = new ExecutedActionMessage { StatusOk = true };

            return Response_FromStatus(actionResult);
        }
        /// <summary>
        /// SuppressUnsuppress takes the application name by ref, so that call may rewrite the local
        /// copy. The last three arguments are the action's verb, its past-tense label and the
        /// default comment for when the operator gives none.
        /// </summary>
        public ApiCollection SuppressInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return SuppressUnsuppress(resourceName, categoryName, ref applicationName, userIdentity, data,
            true,
            "suppress",
            "Suppressed",
            "User suppressed instance without an explicit comment");
        }
        public ApiCollection UnsuppressInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return SuppressUnsuppress(resourceName, categoryName, ref applicationName, userIdentity, data,
            false,
            "unsuppress",
            "Unsuppressed",
            "User unsuppressed instance without an explicit comment");
        }
        /// <summary>
        /// TerminateInstances and TerminateInstancesWithComment pass identical arguments, so both
        /// routes behave the same way. The final false selects termination in the shared helper.
        /// </summary>
        public ApiCollection TerminateInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return SuspendTerminateInstances(resourceName, categoryName, applicationName, userIdentity, data,
               "terminate",
               "Terminated",
               false);
        }

        public ApiCollection TerminateInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return SuspendTerminateInstances(resourceName, categoryName, applicationName, userIdentity, data,
               "terminate",
               "Terminated",
               false);
        }

        /// <summary>
        /// The final true selects suspension in SuspendTerminateInstances. The two strings are the
        /// singular and plural labels used in status text.
        /// </summary>
        public ApiCollection SuspendInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return SuspendTerminateInstances(resourceName, categoryName, applicationName, userIdentity, data,
               "suspend",
               "Suspended",
               true);
        }
        /// <summary>
        /// Acts on every matching instance rather than a posted id list, which is why this endpoint
        /// has no data parameter.
        /// </summary>
        public ApiCollection TerminateAllInstances(string resourceName, string categoryName, string applicationName, string userIdentity)
        {
            return SuspendTerminateAllInstances(resourceName, categoryName, applicationName, userIdentity,
               "terminate",
               "Terminated",
               false);
        }

        public ApiCollection SuspendAllInstances(string resourceName, string categoryName, string applicationName, string userIdentity)
        {
            return SuspendTerminateAllInstances(resourceName, categoryName, applicationName, userIdentity,
               "suspend",
               "Suspended",
               true);
        }
        /// <summary>
        /// Shared body of Suspend All and Terminate All. The helper collects every matching
        /// instance id for the resource, category and application. Those ids are then suspended or
        /// terminated with a fixed system comment, and the success count is reported in the
        /// message.
        /// </summary>
        public ApiCollection SuspendTerminateAllInstances(
           string resourceName, string categoryName, string applicationName, string userIdentity,
           string typeNameSingle, string typeNameMulti, bool suspend)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;

            // Any application name that contains this marker text is treated as no application, so
            // the helper calls below receive an empty string.
            if (applicationName.IndexOf("Missing Application Name") > -1)
                applicationName = string.Empty;

            var actionResult = new ExecutedActionMessage { StatusOk = true };
            IServiceSettings settings = _settings;
            var helper = new InstanceHelper(ref settings, _sourceManager);

            // The type id is looked up outside the try block, so a failure here is not turned into
            // a status message and leaves the method.
            var typeId = GetServiceTypeId(resourceName, categoryName, applicationName);
            // appType starts empty so the failure message in the catch block can still be built
            // when the id lookup throws before filling the out value.
            var appType = string.Empty;

            try
            {
                var ids = helper.GetAllInstancesToTerminateOrResumeOrSuspend(resourceName, categoryName, applicationName, typeId, out appType);

                MultiActionCount result;
                if (suspend)
                {
                    result = helper.SuspendInstances(applicationName, ids, userIdentity, "Instance suspended part of a Suspend All operation");
                }
                else
                {
                    result = helper.TerminateInstances(applicationName, ids, userIdentity, "Instance terminated part of a Terminate All operation");
                }

                // UpdateStatus receives both the singular and plural labels, so it can phrase the
                // status for one instance or for several.
                UpdateStatus(applicationName, actionResult, result, typeNameSingle, typeNameMulti);

                // Assigned after UpdateStatus, so this text is the message returned on success.
                // For example, with typeNameMulti "Suspended", a SucceedCount of 12 and
                // application "App1", it reads "Suspended 12 instances for {appType} BizTalk
                // Application: 'App1'."
                actionResult.Message = String.Format(
                    "{0} {1} instances for {2} BizTalk Application: '{3}'.",
                    typeNameMulti, result.SucceedCount, appType, applicationName);
            }
            catch (Exception ex)
            {
                actionResult.Message = LogFailure("Failed to " + typeNameSingle + " the instances for " + appType + ", BizTalk Application: '" + applicationName + "'"
                      , ex);
                // Any exception from collecting ids or running the action turns the whole response
                // into a failure. The count of instances already processed is not reported.
                actionResult.StatusOk = false;
            }

            return Response_FromStatus(actionResult);
        }
        /// <summary>
        /// Both resume endpoints delegate to the same internal method, so a comment in the posted
        /// data is honoured on either route.
        /// </summary>
        public ApiCollection ResumeInstancesWithComment(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return ResumeInstancesWithCommentInternal(resourceName, categoryName, applicationName, userIdentity, data);
        }

        public ApiCollection ResumeInstances(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            return ResumeInstancesWithCommentInternal(resourceName, categoryName, applicationName, userIdentity, data);
        }
        /// <summary>
        /// Resumes only the posted instance ids. The JSON body supplies the ids and an optional
        /// comment, and both are passed to the helper with the caller's identity.
        /// </summary>
        public ApiCollection ResumeInstancesWithCommentInternal(string resourceName, string categoryName, string applicationName, string userIdentity, string data)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;

            if (applicationName.IndexOf("Missing Application Name") > -1)
                applicationName = string.Empty;

            var actionResult = new ExecutedActionMessage { StatusOk = true };

            try
            {
                IServiceSettings settings = _settings;
                var helper = new InstanceHelper(ref settings, _sourceManager);

                // Extract Data
                var incommingData = JsonConvert.DeserializeObject<MgmtInstanceComment>(data);

                // The comment comes straight from the request, so it may be null when the operator
                // gave none.
                var result = helper.ResumeInstances(applicationName, incommingData.InstanceIds, userIdentity, incommingData.Comment);

                // The status text is built from the helper's MultiActionCount with the "resume"
                // and "Resumed" labels.
                UpdateStatus(applicationName, actionResult, result, "resume", "Resumed");
            }
            catch (Exception ex)
            {
                actionResult.Message = LogFailure("Failed to resume suspended instances in BizTalk application '" + applicationName + "'"
                     , ex);
                actionResult.StatusOk = false;
            }

            return Response_FromStatus(actionResult);
        }
        /// <summary>
        /// Resumes every instance that the helper selects for this resource, category and
        /// application. Unlike the posted-id variant, this endpoint sends no comment.
        /// </summary>
        public ApiCollection ResumeAllInstances(string resourceName, string categoryName, string applicationName, string userIdentity)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;

            if (applicationName.IndexOf("Missing Application Name") > -1)
                applicationName = string.Empty;

            var actionResult = new ExecutedActionMessage { StatusOk = true };

            try
            {
                IServiceSettings settings = _settings;
                var helper = new InstanceHelper(ref settings, _sourceManager);

                // Here the type id lookup sits inside the try block, so unlike Suspend All its
                // failure becomes a failed status instead of an exception.
                var typeId = GetServiceTypeId(resourceName, categoryName, applicationName);
                List<Guid> ids;
                MultiActionCount result;
                string appType;

                ids = helper.GetAllInstancesToTerminateOrResumeOrSuspend(resourceName, categoryName, applicationName, typeId, out appType);

                // A null comment is passed because a resume-all request carries no operator text.
                result = helper.ResumeInstances(applicationName, ids, userIdentity, null);

                UpdateStatus(applicationName, actionResult, result, "resume", "Resumed");
            }
            catch (Exception ex)
            {
                actionResult.Message = LogFailure("Failed to resume instances for BizTalk application '" + applicationName + "'"
                     , ex);
                actionResult.StatusOk = false;
            }

            return Response_FromStatus(actionResult);
        }

        /// <summary>
        /// Returns one page of live suspended instances from BizTalk, plus the filter state,
        /// reasons and thresholds that the SuspendedInstancesManage template needs.
        /// </summary>
        public ApiCollection SuspendedInstances(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom, string dateTimeTo, string errorDescription, string reasonsIds, string activityIdentity, string filterApplicationName)
        {

            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;


            var actionResult = new ExecutedActionMessage { StatusOk = true };

            if (applicationName.IndexOf("Missing Application Name") > -1)
                applicationName = string.Empty;

            // The page size is fixed at 25 and is not taken from the request.
            int numberOfItems = 25; // Default value

            // Page numbers below 1 are clamped, so page 0 or -3 both show the first page.
            if (page <= 0)
            {
                page = 1;
            }

            // For the group-wide category, a non-blank filter name replaces the application name.
            // From here on the query targets that one application.
            if (Strings.Compare(categoryName, "Group"))
            {
                if (!string.IsNullOrWhiteSpace(filterApplicationName))
                {
                    applicationName = filterApplicationName;
                }
            }

            try
            {
                List<int> reasonsIdsList;

                // Reason ids are parsed from the request text by TryParseReasonsIds when present.
                if (!string.IsNullOrEmpty(reasonsIds))
                {
                    reasonsIdsList = TryParseReasonsIds(reasonsIds);
                }
                else
                {
                    // With no reason filter, the list holds the single sentinel -1, which the
                    // helper treats as all reasons. The history endpoint uses an empty list in the
                    // same case.
                    reasonsIdsList = new List<int> { -1 }; // -1 means all
                }

                // The filter name is also wrapped as a one-element App list, so the view can show
                // the current application filter. That list is never empty, even when the name is
                // null.
                var suspendedInstancesPagingListViewModel = GetSuspendedInstancesByFilter(
                    resourceName,
                    categoryName,
                    applicationName,
                    page,
                    numberOfItems,
                    dateTimeFrom,
                    dateTimeTo,
                    errorDescription,
                    reasonsIdsList,
                    activityIdentity,
                    new List<App>() { new App() { Name = filterApplicationName } }, false);

                var myCollection = new Collection
                {
                    Items = new List<Item>()
                    {
                        new Item
                        {
                            Data = suspendedInstancesPagingListViewModel
                        }
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "SuspendedInstancesManage" })
                };

                return Response_Ok(myCollection);
            }
            catch (Exception ex)
            {
                // The failure is written twice, once through LogFailure, whose return value
                // becomes the response text, and once through LogError.
                actionResult.Message = LogFailure(
                    "Failed to retrieve suspended messages for '" + resourceName + "' in BizTalk application '" +
                    applicationName + "'"
                    , ex);
                actionResult.StatusOk = false;

                LogError("Failed to retrieve suspended messages for '" + resourceName + "' in BizTalk application '" + applicationName + "'.", ex);

                return Response_InternalServerError("500", "Exception", actionResult.Message);
            }
        }

        /// <summary>
        /// Returns one page of suspended-instance history from the agent database rather than from
        /// BizTalk, rendered with the SuspendedInstancesHistory template.
        /// </summary>
        public ApiCollection SuspendedInstancesHistory(string resourceName, string categoryName, string applicationName,
            int page, string dateTimeFrom, string dateTimeTo, string errorDescription, string reasonsIds,
            string activityIdentity, string filterApplicationName)
        {
            try
            {


                // Validation runs inside the try block here, so an exception from it is also
                // logged and returned as a 500 response.
                var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                if (validationResult != null)
                    return validationResult;


                if (applicationName.IndexOf("Missing Application Name") > -1)
                    applicationName = string.Empty;


                if (!_settings.UseMonitorAgentDatabase)
                    return Response_MonitorAgentDatabase_NotActivated();

                // In this endpoint filterApplicationName is read as a JSON array of App objects,
                // not as a plain name as in SuspendedInstances. It is only read for the Group
                // category.
                var allFilterNames = GetDefaultApplicationFilter(categoryName, filterApplicationName);

                var dataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);

                // When the agent database cannot be reached, a dedicated no-connection response is
                // returned instead of an error.
                if (dataAccess.CanConnect)
                {

                    List<int> reasonsIdsList;

                    if (!string.IsNullOrEmpty(reasonsIds))
                    {
                        reasonsIdsList = TryParseReasonsIds(reasonsIds);
                    }
                    else
                    {
                        // An empty reason list is passed when no reasons are given. What that list
                        // means is decided by GetSuspendedHistoryViewModel.
                        reasonsIdsList = new List<int>();
                    }

                    // The page is passed on unchanged, without the clamp to 1 used for live
                    // suspended instances. The page size of 25 is given as a named argument.
                    var suspendedInstancesPagingListViewModel = GetSuspendedHistoryViewModel(resourceName, categoryName,
                        applicationName, page, dateTimeFrom, dateTimeTo, errorDescription, reasonsIdsList,
                        activityIdentity, dataAccess, numberOfItems: 25, allFilterNames);

                    var mycollection = new Collection
                    {
                        Items = new List<Item>()
                    {
                        new Item
                        {
                            Data = suspendedInstancesPagingListViewModel
                        }
                    },
                        Template = GetTemplates(new List<string> { "_CommonScripts", "SuspendedInstancesHistory" })
                    };

                    return Response_Ok(mycollection);
                }

                return Response_MonitorAgentDatabase_NoConnection();
            }
            catch (Exception ex)
            {
                var actionResult = new ExecutedActionMessage
                {
                    Message = LogFailure(
                        "Failed to retrieve suspended messages for '" + resourceName + "' in BizTalk application '" +
                        applicationName + "'"
                        , ex),
                    StatusOk = false
                };

                LogError("Failed to retrieve suspended messages for '" + resourceName + "' in BizTalk application '" + applicationName + "'.", ex);

                return Response_InternalServerError("500", "Exception", actionResult.Message);
            }
        }

        /// <summary>
        /// Lists active instances in pages for the ManageInstances template. Paging, sort order and
        /// filter text are taken from the request and packed into one InstanceListQuery.
        /// </summary>
        public ApiCollection ManageInstances(string resourceName, string categoryName, string applicationName, int page, int pageSize, string sort, string filter)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;


            if (applicationName.IndexOf("Missing Application Name") > -1)
                applicationName = string.Empty;

            // The type id lookup and query creation run before the try block, so their exceptions
            // are not converted into a 500 response.
            var typeId = GetServiceTypeId(resourceName, categoryName, applicationName);
            var listQuery = InstanceListQuery.Create(page, pageSize, sort, filter);

            try
            {
                IServiceSettings settings = _settings;
                var helper = new InstanceHelper(ref settings, _sourceManager);

                InstancesPagingListViewModel filteredInstances;
                // GetInstanceDetails fills the view model through its out parameter instead of
                // returning it.
                GetInstanceDetails(resourceName, categoryName, applicationName, listQuery, typeId, helper, out filteredInstances);

                var myCollection = new Collection
                {
                    Items = new List<Item>()
                    {
                        new Item
                        {
                            Data = filteredInstances
                        }
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "ManageInstances" })
                };

                return Response_Ok(myCollection);
            }
            catch (Exception ex)
            {
                var actionResult = new ExecutedActionMessage
                {
                    Message = LogFailure(
                        "Failed to retrieve active messages for '" + resourceName + "' in BizTalk application '" +
                        applicationName + "'"
                        , ex),
                    StatusOk = false
                };

                LogError("Failed to retrieve active messages for '" + resourceName + "' in BizTalk application '" + applicationName + "'.", ex);

                return Response_InternalServerError("500", "Exception", actionResult.Message);
            }
        }

        /// <summary>
        /// Returns the number of suspended instances as plain text, not as a collection, so callers
        /// can show a badge cheaply.
        /// </summary>
        public ApiCollection SuspendedInstancesCount(string resourceName, string categoryName, string applicationName)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
                return validationResult;


            if (applicationName.IndexOf("Missing Application Name") > -1)
                applicationName = string.Empty;

            var typeId = GetServiceTypeId(resourceName, categoryName, applicationName);

            try
            {
                IServiceSettings settings = _settings;
                var helper = new InstanceHelper(ref settings, _sourceManager);

                // A page size of 1 keeps the returned list to at most one instance, since only the
                // out value is used.
                const int pageSize = 1;
                // The helper takes the page by ref and may change it, so a local variable is used
                // and then discarded.
                var tempPage = 1;
                int instanceCount;

                // The call asks for all reasons (-1), no error or activity text, and the widest
                // date range, DateTime.MinValue up to now. The out value is then returned as the
                // count.
                helper.ActionGetSuspendedInstances(resourceName, applicationName, typeId, pageSize, ref tempPage, out instanceCount, new List<int> { -1 }, null, DateTime.MinValue, DateTime.Now, null, false);
                return OkText(instanceCount.ToString());
            }
            catch (Exception ex)
            {
                var actionResult = new ExecutedActionMessage
                {
                    Message = LogFailure(
                        "Failed to retrieve suspended messages for '" + resourceName + "' in BizTalk application '" +
                        applicationName + "'"
                        , ex),
                    StatusOk = false
                };

                LogError("Failed to retrieve suspended messages for '" + resourceName + "' in BizTalk application '" + applicationName + "'.", ex);

                return Response_InternalServerError("500", "Exception", actionResult.Message);
            }
        }

        #region Private Methods

        /// <summary>
        /// Builds the view model for the suspended-instances page. It resolves the date filter,
        /// fetches one page from the helper, and adds group, resume-count, threshold, resumability,
        /// filter and pagination data.
        /// </summary>
        SuspendedInstancesPagingListViewModel GetSuspendedInstancesByFilter(string resourceName, string categoryName, string applicationName,
            int page, int numberOfItems, string dateTimeFrom, string dateTimeTo, string errorDescription,
            List<int> reasonsIds, string activityIdentity, List<App> filterApplicationNames, bool isCSVDownload)
        {
            DateTime dateFrom;
            // A missing start date defaults to three months before the current UTC time. A given
            // value is parsed by TryParseFilterDateTime.
            if (string.IsNullOrEmpty(dateTimeFrom))
            {
                dateFrom = DateTime.UtcNow.AddMonths(-3);
            }
            else
            {
                dateFrom = TryParseFilterDateTime(dateTimeFrom);
            }

            DateTime dateTo;
            if (string.IsNullOrEmpty(dateTimeTo))
            {
                // A missing end date defaults to the current UTC time. With both dates missing,
                // the filter covers the last three months up to now.
                dateTo = DateTime.UtcNow;
            }
            else
            {
                dateTo = TryParseFilterDateTime(dateTimeTo);
            }

            // Only the view model's copy of the error text is turned from null into empty. The
            // helper below still receives the raw errorDescription.
            var erDescr = string.IsNullOrEmpty(errorDescription) ? string.Empty : errorDescription;
            var typeId = GetServiceTypeId(resourceName, categoryName, applicationName);

            IServiceSettings settings = _settings;
            var helper = new InstanceHelper(ref settings, _sourceManager);

            // page is passed by ref, so the helper may adjust it. The adjusted value, and the out
            // value resultantPage, are what the pagination below uses.
            var suspendedInstances = helper.ActionGetSuspendedInstances(resourceName, applicationName, typeId, numberOfItems, ref page, out int resultantPage, reasonsIds, errorDescription, dateFrom, dateTo, activityIdentity, isCSVDownload);

            var bizTalkGroup = _sourceManager.Connector.GetGroupInformation();

            var suspendedViewModel = new SuspendedInstancesPagingListViewModel
            {
                GroupName = bizTalkGroup.FullName,
                VisibleBody = _settings.SuspendedMessagesBodyVisibility,
                VisibleContext = _settings.SuspendedMessagesContextVisibility,
                ApplicationName = applicationName,
                CategoryName = categoryName,
                ResourceName = resourceName,
                SuspendedInstances = suspendedInstances
            };

            // A group-wide search adds the list of applications for the filter drop-down, sorted
            // by name with string.CompareTo, which is culture-sensitive.
            if (Strings.Compare(categoryName, "Group"))
            {
                // Get all application Names
                var applications = GetApplicationsForFilter();

                suspendedViewModel.Group.IsGroupSearch = true;

                if (applications.Count > 0)
                {
                    applications.Sort((a, b) => a.Name.CompareTo(b.Name));
                    suspendedViewModel.Applications = applications;
                }
            }

            // The blocking flag and resume counts are only worked out when the page contains
            // instances. On an empty or null page they keep their defaults.
            if (suspendedInstances != null && suspendedInstances.Count > 0)
            {
                suspendedViewModel.HasBlockingMessage = suspendedInstances.SelectMany(t => t.Messages).Any(m => m.IsBlockingMessage);

                var idList = suspendedInstances.Select(t => t.InstanceId).ToList();
                if (_settings.UseMonitorAgentDatabase)
                {
                    var dataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
                    // The async database read is awaited synchronously with
                    // GetAwaiter().GetResult(), because this method is synchronous. It runs once
                    // for all ids on the page.
                    var resumeTryCountList = dataAccess.SelectResumeTryCountAsync(idList, commandTimeoutSeconds: _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();

                    foreach (var suspendedInstance in suspendedInstances)
                    {
                        // Each instance is matched by id against the returned rows. An instance
                        // with no row keeps the resume count it already had.
                        var resumeTryCount = resumeTryCountList.FirstOrDefault(d => d.SuspendedInstanceId == suspendedInstance.InstanceId);
                        if (resumeTryCount != null)
                        {
                            suspendedInstance.ResumeTryCount = resumeTryCount.ResumeTryCount;
                        }
                    }
                }
            }

            // An application-specific threshold is used when one matches the application name
            // through the three-argument Strings.Compare. Otherwise the global
            // SuspendedInstancesThreshold applies.
            CountAndTimeSpanThreshold threshold = _settings.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold.FirstOrDefault(s => Strings.Compare(s.ApplicationName, applicationName, true));

            if (threshold == null)
            {
                threshold = _settings.SuspendedInstancesThreshold;
            }

            // Thresholds
            suspendedViewModel.SuspendedInstancesThreshold = threshold;

            // Because && binds tighter than ||, this reads as two alternatives. Without
            // per-service instances, the plain resumable category or Group qualifies. With
            // per-service instances, only the three per-service resumable categories qualify. For
            // example, "Group" counts as resumable only when InstancesByService is false.
            var isResumableCategory = !_settings.InstancesByService && (categoryName.Equals("Suspended instance(s) (resumable)") || categoryName.Equals("Group")) || _settings.InstancesByService && (categoryName.Equals("Suspended instance(s) (resumable) - Send Port") ||
                                      categoryName.Equals("Suspended instance(s) (resumable) - Receive Port") ||
                                      categoryName.Equals("Suspended instance(s) (resumable) - Orchestration"));

            // Resumable is only ever set to true here. Otherwise the view model keeps its default
            // value.
            if (isResumableCategory)
            {
                suspendedViewModel.Resumable = true;
            }

            // A null or empty filter list leaves both the list and its JSON copy unset on the view
            // model.
            if (filterApplicationNames != null && filterApplicationNames.Count > 0)
            {
                suspendedViewModel.FilterApplicationNames = filterApplicationNames;
                suspendedViewModel.FilterApplicationNamesJSON = JsonConvert.SerializeObject(filterApplicationNames);
            }


            // The "u" format writes the sortable universal pattern with a trailing Z, but it does
            // not convert the value. Parsed local times are therefore printed unchanged.
            suspendedViewModel.FilterDateTimeFrom = dateFrom.ToString("u");
            suspendedViewModel.FilterDateTimeTo = dateTo.ToString("u");
            suspendedViewModel.FilterErrorDesc = erDescr;
            suspendedViewModel.FilterReasonIds = reasonsIds;
            suspendedViewModel.FilterActivityIdentity = activityIdentity;

            // Reasons are sorted by their Reason text and also serialized to JSON, so the page can
            // rebuild the reason filter on the client.
            suspendedViewModel.Reasons = ReasonHelper.GetSuspendedReasons().OrderBy(cr => cr.Reason).ToList();
            suspendedViewModel.ReasonsJSON = JsonConvert.SerializeObject(suspendedViewModel.Reasons);

            suspendedViewModel.CultureInfo = _settings.CultureInfo;

            // Page info
            suspendedViewModel.Pagination = new PaginationViewModel(resultantPage, page, numberOfItems);
            // GeneratePages must run after the constructor, because the constructor alone does not
            // fill the page list that the template renders.
            suspendedViewModel.Pagination.GeneratePages();

            suspendedViewModel.UseMonitorAgentDatabase = _settings.UseMonitorAgentDatabase;

            return suspendedViewModel;
        }

        /// <summary>
        /// Returns the application filter for the history query. A JSON array of App objects is
        /// parsed only for the Group category with non-blank input. Every other case returns null.
        /// </summary>
        private static List<App> GetDefaultApplicationFilter(string categoryName, string filterApplicationName)
        {
            if (Strings.Compare(categoryName, "Group"))
            {
                if (!string.IsNullOrWhiteSpace(filterApplicationName))
                {
                    return JsonConvert.DeserializeObject<List<App>>(filterApplicationName);
                }
            }

            return null;
        }

        #endregion Private Methods
    }
}
