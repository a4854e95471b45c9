/*
 * Builds the monitored resources for one application, or for one receive or send port of it, and
 * adds one resource for each instance state whose threshold is enabled in the shared _settings.
 * The three builders append to a list the caller supplies and never clear it, so several calls can
 * fill one list. Every resource is made by CreateResource, which gets its description by key from
 * a fixed lookup, and only when detailed descriptions are turned on. Port resources take their
 * names from service.GetName, while application resources use plain labels. A separate table pairs
 * engine error texts with their hexadecimal codes.
 */
using log4net;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Properties;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper : BaseHelper
    {
        /// <summary>
        /// Static and settable, so a value assigned anywhere holds for every InstanceHelper in the
        /// process; it defaults to 500,000.
        /// </summary>
        internal static int CsvExportMaxRows { get; set; } = 500_000;

        /// <summary>
        /// A single logger shared by static code, named by a fixed string rather than by the type.
        /// </summary>
        private static readonly ILog StaticLog = LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (InstanceHelper)");

        // Descriptions for the various type of BizTalk Instances
        private static readonly Dictionary<string, string> _descriptionLookup = new Dictionary<string, string>
        {
            // Suspended instances.
            { "SUSPENDED_INSTANCES_RESUMABLE", "Monitor the count of Suspended resumable instances grouped by BizTalk Application name. A large number of suspended instances may bloat your messagebox and decrease performance." },

            // Suspended instances.
            { "SUSPENDED_INSTANCES_NOT_RESUMABLE", "Monitor the count of Suspended not resumable instances grouped by BizTalk Application name. A large number of suspended not resumable instances may bloat your messagebox and decrease performance." },

            // Dehydrated orchestration instances.
            { "DEHYDRATED_ORCHESTRATION_INSTANCES", "Monitor the count of dehydrated orchestration instances grouped by BizTalk Application name. A large number of dehydrated instances may bloat your messagebox and decrease performance." },

            // Active instances.
            { "ACTIVE_INSTANCES", "Monitor the count of active instances grouped by BizTalk Application name. The service instance is currently in memory." },

            // Schedule instances.
            { "SCHEDULED_INSTANCES", "Monitor the count of scheduled instances grouped by BizTalk Application name. Scheduled is a ready-to-run sub-state in which a service is ready to process but will commence processing only within a specified window of time (service window). The service window can be specified by the user in the properties dialog box for the port. Outside of that service window, the service is shown as 'scheduled.' Note that when you suspend a scheduled instance and then resume it, the instance goes into a dehydrated state." },

            // Ready to run instances.
            { "READYTORUN_INSTANCES", "Monitor the count of ready to run instances grouped by BizTalk Application name. A service instance has received an activation message, but hasn't started yet. When the number of ready-to-run instances continually increases, the resources to process the workload may be insufficient or unavailable." },

            // Retrying instances.
            { "RETRYING_INSTANCES", "Monitor the count of retrying instances grouped by BizTalk Application name. The Send port instance periodically re-tries to send a message, typically because the destination URI is unavailable. Users can set the retry interval and count in the port properties." },
        };

        /// <summary>
        /// Appends receive-port resources in a fixed order and never removes any, so calling it
        /// twice for the same port adds duplicates. For example, with only the suspended and
        /// retrying thresholds enabled, three resources are added: resumable, not resumable, then
        /// retrying.
        /// </summary>
        private void AddReceivePortResources(BizTalkService service, int applicationId, List<Resource> resources)
        {
            // One threshold setting controls both suspended resources, so they are always added or
            // skipped together.
            if (_settings.SuspendedInstancesThreshold.Enabled)
            {
                // Receive and send ports pass the same labels to GetName, so the category id is
                // what tells their resources apart.
                resources.Add(CreateResource(service.GetName("Suspended instance(s) (resumable)"), BizTalkCategories.ReceivePort_SuspendedInstanceResumable, applicationId, "SUSPENDED_INSTANCES_RESUMABLE"));
                resources.Add(CreateResource(service.GetName("Suspended instance(s) (not resumable)"), BizTalkCategories.ReceivePort_SuspendedInstanceNotResumable, applicationId, "SUSPENDED_INSTANCES_NOT_RESUMABLE"));
            }

            if (_settings.ActiveInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Active instance(s)"), BizTalkCategories.ReceivePort_Active, applicationId, "ACTIVE_INSTANCES"));
            }

            if (_settings.ScheduledInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Scheduled instance(s)"), BizTalkCategories.ReceivePort_Scheduled, applicationId, "SCHEDULED_INSTANCES"));
            }

            if (_settings.ReadyToRunInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Ready to run instance(s)"), BizTalkCategories.ReceivePort_ReadyToRun, applicationId, "READYTORUN_INSTANCES"));
            }

            if (_settings.RetryingInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Retrying instance(s)"), BizTalkCategories.ReceivePort_Retrying, applicationId, "RETRYING_INSTANCES"));
            }
        }

        /// <summary>
        /// Follows the receive-port builder step for step but uses send-port categories. It has no
        /// dehydrated check, so the dehydrated threshold affects only application-level resources.
        /// </summary>
        private void AddSendPortResources(BizTalkService service, int applicationId, List<Resource> resources)
        {
            if (_settings.SuspendedInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Suspended instance(s) (resumable)"), BizTalkCategories.SendPort_SuspendedInstanceResumable, applicationId, "SUSPENDED_INSTANCES_RESUMABLE"));
                resources.Add(CreateResource(service.GetName("Suspended instance(s) (not resumable)"), BizTalkCategories.SendPort_SuspendedInstanceNotResumable, applicationId, "SUSPENDED_INSTANCES_NOT_RESUMABLE"));
            }

            if (_settings.ActiveInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Active instance(s)"), BizTalkCategories.SendPort_Active, applicationId, "ACTIVE_INSTANCES"));
            }

            if (_settings.ScheduledInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Scheduled instance(s)"), BizTalkCategories.SendPort_Dehydrated, applicationId, "SCHEDULED_INSTANCES"));
            }

            if (_settings.ReadyToRunInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Ready to run instance(s)"), BizTalkCategories.SendPort_ReadyToRun, applicationId, "READYTORUN_INSTANCES"));
            }

            if (_settings.RetryingInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource(service.GetName("Retrying instance(s)"), BizTalkCategories.SendPort_Retrying, applicationId, "RETRYING_INSTANCES"));
            }
        }

        /// <summary>
        /// Appends application-wide resources whose names are the bare labels, with no service
        /// prefix. Only the dehydrated resource depends on hasOrchestration. With every threshold
        /// enabled, an application with orchestrations gets seven resources and one without gets
        /// six.
        /// </summary>
        private void CreateResourcesForApplication(int applicationId, bool hasOrchestration, List<Resource> resources)
        {
            if (_settings.SuspendedInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource("Suspended instance(s) (resumable)", BizTalkCategories.SuspendedInstanceResumable, applicationId, "SUSPENDED_INSTANCES_RESUMABLE"));

                resources.Add(CreateResource("Suspended instance(s) (not resumable)", BizTalkCategories.SuspendedInstanceNotResumable, applicationId, "SUSPENDED_INSTANCES_NOT_RESUMABLE"));
            }

            // The dehydrated resource needs both its threshold enabled and the application to have
            // orchestrations. If either is false, it is skipped.
            if (_settings.DehydratedInstancesThreshold.Enabled & hasOrchestration)
            {
                resources.Add(CreateResource("Dehydrated orchestration instance(s)", BizTalkCategories.Dehydrated, applicationId, "DEHYDRATED_ORCHESTRATION_INSTANCES"));
            }

            if (_settings.ActiveInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource("Active instance(s)", BizTalkCategories.Active, applicationId, "ACTIVE_INSTANCES"));
            }

            if (_settings.ScheduledInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource("Scheduled instance(s)", BizTalkCategories.Scheduled, applicationId, "SCHEDULED_INSTANCES"));
            }

            if (_settings.ReadyToRunInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource("Ready to run instance(s)", BizTalkCategories.ReadyToRun, applicationId, "READYTORUN_INSTANCES"));
            }

            if (_settings.RetryingInstancesThreshold.Enabled)
            {
                resources.Add(CreateResource("Retrying instance(s)", BizTalkCategories.Retrying, applicationId, "RETRYING_INSTANCES"));
            }
        }

        /// <summary>
        /// categoryPropertyName is only the key for the description text, and the numeric
        /// categoryId is the category itself. Every new resource starts as OK with an empty log
        /// text, whatever the settings are.
        /// </summary>
        private Resource CreateResource(string name, int categoryId, int applicationId, string categoryPropertyName)
        {
            // This is empty when detailed descriptions are off, and also when the key is not in
            // the lookup.
            var description = GetInstanceDescriptionByCategoryPropertyName(categoryPropertyName);

            var r = new Resource
            {
                Name = name,
                CategoryId = categoryId,
                ApplicationId = applicationId,
                StatusCode = ResourceStatusCode.OK,
                Description = description,
                LogText = string.Empty,
            };
            return r;
        }
        /// <summary>
        ///     Get detailed description for selected constant - if enabled by the settings.
        /// </summary>
        private string GetInstanceDescriptionByCategoryPropertyName(string categoryPropertyName)
        {
            // With detailed descriptions off, the lookup is skipped entirely, so unknown keys are
            // not logged in that case.
            if (!_settings.UseDetailedDescription)
            {
                return string.Empty;
            }

            return GetConstantsDescription(categoryPropertyName);
        }

        /// <summary>
        ///     Return detailed description for the given instance category.
        ///     Description is fetched from a Dictionary.
        /// </summary>
        private string GetConstantsDescription(string category)
        {
            // Check if the dictionary contains the category.
            if (_descriptionLookup.TryGetValue(category, out var description))
            {
                // Keys match case-sensitively under the dictionary's default string comparer, so
                // "active_instances" would miss and fall through to the empty result.
                return description;
            }

            // A missing key is not treated as an error: it is logged at debug level, and the
            // caller gets the same empty string as when descriptions are disabled.
            LogDebug("Could not get Instances description for " + category + ". Returning default empty description");

            // Return default description if data can't be found.
            return string.Empty;
        }

        /// <summary>
        /// A two-column array, not a dictionary: column 0 holds the engine text and column 1 the
        /// matching code, in 15 rows. Finding an entry means scanning the rows, and the two entries
        /// in a row must stay paired.
        /// </summary>
        private static readonly string[,] errorShortDescription = new string[,]
        {
            { EngineString.Err1657, "0xC0C01657" },
            { EngineString.Err1658, "0xC0C01658" },
            { EngineString.Err167A, "0xC0C0167A" },
            { EngineString.Err1680, "0xC0C01680" },
            { EngineString.Err1696, "0xC0C01696" },
            { EngineString.Err1698, "0xC0C01698" },
            { EngineString.Err16A1, "0xC0C016A1" },
            { EngineString.Err16A2, "0xC0C016A2" },
            { EngineString.Err16AA, "0xC0C016AA" },
            { EngineString.Err16AB, "0xC0C016AB" },
            { EngineString.Err1B4D, "0xC0C01B4D" },
            { EngineString.Err1B4E, "0xC0C01B4E" },
            { EngineString.Err1B50, "0xC0C01B50" },
            { EngineString.Err1B51, "0xC0C01B51" },
            { EngineString.Err1B52, "0xC0C01B52" },
        };
    }
}
