/*
 * Builds the monitoring Resource entries for a BizTalk application, one for each instance state
 * whose threshold setting is enabled. Entries are made either at application level or for a send
 * port, and send-port names come from service.GetName. Each entry goes through CreateResource,
 * which marks it successful with empty log text and fills its description through
 * GetInstanceDescriptionByCategoryPropertyName. That description is empty unless detailed
 * descriptions are enabled; otherwise it is looked up by category key in a static table, so the
 * key strings passed in must match that table's keys exactly. The file also holds a row limit and
 * an error code table.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Properties;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
	public partial class InstanceHelper : BaseHelper
	{
		#region private methods

		/// <summary>
		/// Appends to the caller's list in a fixed order: both suspended entries, then active,
		/// scheduled, ready-to-run and retrying. Disabled thresholds are skipped and nothing checks
		/// for duplicates, so calling twice with the same list adds every entry again. For example,
		/// with only suspended and retrying enabled it adds three entries.
		/// </summary>
		private void AddSendPortResources(BizTalkService service, int applicationId, List<Resource> resources)
		{
			if (_settings.SuspendedInstancesThreshold.Enabled)
			{
				// One suspended threshold switch yields two entries, resumable and not resumable,
				// each with its own category and description key.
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
		/// Application-level counterpart of AddSendPortResources that uses plain names. It adds a
		/// dehydrated orchestration entry between the suspended and active entries only when that
		/// threshold is enabled and hasOrchestration is true. With every threshold enabled it adds
		/// seven entries, or six when hasOrchestration is false.
		/// </summary>
		private void CreateResourcesForApplication(int applicationId, bool hasOrchestration, List<Resource> resources)
		{
			if (_settings.SuspendedInstancesThreshold.Enabled)
			{
				resources.Add(CreateResource("Suspended instance(s) (resumable)", BizTalkCategories.SuspendedInstanceResumable, applicationId, "SUSPENDED_INSTANCES_RESUMABLE"));
				resources.Add(CreateResource("Suspended instance(s) (not resumable)", BizTalkCategories.SuspendedInstanceNotResumable, applicationId, "SUSPENDED_INSTANCES_NOT_RESUMABLE"));
			}
			// The non-short-circuit & evaluates both operands, but with two bools the result
			// matches &&: the entry is added only when both are true.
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
		/// Every resource starts with Success status and empty log text; categoryPropertyName only
		/// selects the description and is not stored on the resource.
		/// </summary>
		private Resource CreateResource(string name, int categoryId, int applicationId, string categoryPropertyName)
		{
			return new Resource
            {
                Name = name,
                CategoryId = categoryId,
                ApplicationId = applicationId,
                StatusCode = ResourceStatusCode.Success,
                Description = GetInstanceDescriptionByCategoryPropertyName(categoryPropertyName),
                LogText = string.Empty
            };
		}
		#endregion

		#region GetDescription
		private string GetInstanceDescriptionByCategoryPropertyName(string categoryPropertyName)
		{
			// When detailed descriptions are off, this returns empty without consulting the table
			// or logging.
			if (!_settings.UseDetailedDescription)
			{
				return string.Empty;
			}
			return GetConstantsDescription(categoryPropertyName);
		}

		/// <summary>
		/// Static and shared by all instances; keys are compared with the default case-sensitive
		/// string comparer, so a key that differs only in case finds no entry.
		/// </summary>
		private static readonly Dictionary<string, string> _descriptionLookup = new Dictionary<string, string>
        {
            { "SUSPENDED_INSTANCES_RESUMABLE", "Monitor the count of Suspended resumable instances grouped by BizTalk Application name. A large number of suspended instances may bloat your messagebox and decrease performance."},
            { "SUSPENDED_INSTANCES_NOT_RESUMABLE", "Monitor the count of Suspended not resumable instances grouped by BizTalk Application name. A large number of suspended not resumable instances may bloat your messagebox and decrease performance."},
            { "DEHYDRATED_ORCHESTRATION_INSTANCES", "Monitor the count of dehydrated orchestration instances grouped by BizTalk Application name. A large number of dehydrated instances may bloat your messagebox and decrease performance."},
            { "ACTIVE_INSTANCES", "Monitor the count of active instances grouped by BizTalk Application name. The service instance is currently in memory."},
            { "SCHEDULED_INSTANCES", "Monitor the count of scheduled instances grouped by BizTalk Application name. Scheduled is a ready-to-run sub-state in which a service is ready to process but will commence processing only within a specified window of time (service window). The service window can be specified by the user in the properties dialog box for the port. Outside of that service window, the service is shown as 'scheduled.' Note that when you suspend a scheduled instance and then resume it, the instance goes into a dehydrated state."},
            { "READYTORUN_INSTANCES", "Monitor the count of ready to run instances grouped by BizTalk Application name. A service instance has received an activation message, but hasn't started yet. When the number of ready-to-run instances continually increases, the resources to process the workload may be insufficient or unavailable."},
            { "RETRYING_INSTANCES", "Monitor the count of retrying instances grouped by BizTalk Application name. The Send port instance periodically re-tries to send a message, typically because the destination URI is unavailable. Users can set the retry interval and count in the port properties."}
        };

        private string GetConstantsDescription(string category)
		{
			// A missing key is not an error: it is logged at debug level and yields an empty
			// description, the same result as when detailed descriptions are disabled.
			if (_descriptionLookup.TryGetValue(category, out var description))
			{
				return description;
			}
			LogDebug($"Could not get Instances description for {category}. Returning default empty description");
			return string.Empty;
		}
        #endregion

        #region csv-Helpers

        /// <summary>
        /// Row limit of 500000; because it is static and not readonly, any assignment changes it
        /// for every instance.
        /// </summary>
        private static int _csvExportMaxRows = 500000;

        /// <summary>
        /// Two-column table in which each row pairs an EngineString value in column 0 with a
        /// hexadecimal code string in column 1.
        /// </summary>
        private static readonly string[,] errorShortDescription =
        {
            {EngineString.Err1657, "0xC0C01657"},
            {EngineString.Err1658, "0xC0C01658"},
            {EngineString.Err167A, "0xC0C0167A"},
            {EngineString.Err1680, "0xC0C01680"},
            {EngineString.Err1696, "0xC0C01696"},
            {EngineString.Err1698, "0xC0C01698"},
            {EngineString.Err16A1, "0xC0C016A1"},
            {EngineString.Err16A2, "0xC0C016A2"},
            {EngineString.Err16AA, "0xC0C016AA"},
            {EngineString.Err16AB, "0xC0C016AB"},
            {EngineString.Err1B4D, "0xC0C01B4D"},
            {EngineString.Err1B4E, "0xC0C01B4E"},
            {EngineString.Err1B50, "0xC0C01B50"},
            {EngineString.Err1B51, "0xC0C01B51"},
            {EngineString.Err1B52, "0xC0C01B52"},
        };

        #endregion
    }
}
