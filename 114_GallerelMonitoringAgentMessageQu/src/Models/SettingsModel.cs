using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.Models
{

	/// <summary>
	/// Class SettingsModel.
	/// </summary>
	public class SettingsModel
	{
		/// <summary>
		/// Gets or sets if debug is enabled.
		/// </summary>
		public bool Debug { get; set; }
		/// <summary>
		/// Gets or sets the Gallerel environment. (Local, Dev, Test, QA, Staging, Prod, Other)
		/// </summary>
		public string Environment { get; set; }
		/// <summary>
		/// Gets or sets the current Gallerel version.
		/// </summary>
		public string Version { get; set; }
		/// <summary>
		/// Gets or sets the polling interval in minutes.
		/// </summary>
		public int PollingInterval { get; set; }
		/// <summary>
		/// Gets or sets the standard monitors settings (their alerting format).
		/// </summary>
		public StandardMonitors StandardMonitors { get; set; }
		/// <summary>
		/// Gets or sets the _active mq settings.
		/// </summary>
		/// <value>The _active mq settings.</value>
		public List<ActiveMQOption> ActiveMQs { get; set; }
		/// <summary>
		/// Gets or sets the AnypointMQs.
		/// </summary>
		/// <value>The AnypointMQs.</value>
		public List<Gallerel.MonitoringAgent.AnypointMQ.Models.Settings.AnypointMQConfiguration> AnypointMQs { get; set; }
		/// <summary>
		/// Gets or sets the _MSMQ settings.
		/// </summary>
		/// <value>The _MSMQ settings.</value>
		public List<MsmqOption> MSMQs { get; set; }
		/// <summary>
		/// Gets or sets the _service bus settings.
		/// </summary>
		/// <value>The _service bus settings.</value>
		public List<ServiceBusOption> ServiceBuses { get; set; }

        /// <summary>
        /// Determines whether [is valid configuration] [the specified errors].
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns><c>true</c> if [is valid configuration] [the specified errors]; otherwise, <c>false</c>.</returns>
        public bool IsValidConfiguration(out List<Error> errors)
        {
            // Every check runs and adds its own error, so one call reports all the problems found,
            // not just the first. Each check adds at most one error per entry, no matter how many
            // values repeat.
            errors = new List<Error>();
            #region AMQ

            if (this.ActiveMQs != null)
            {
                // Duplicates across entries need at least two entries. Entries with an empty
                // ConnectionString or Name are skipped, so several blank entries never trip these
                // checks.
                if (this.ActiveMQs.Count > 1)
                {
                    //Check unique key ConnectionString for AMQ
                    if (this.ActiveMQs.Where(t => !String.IsNullOrEmpty(t.ConnectionString))
                        .GroupBy(x => x.ConnectionString)
                        .Any(g => g.Count() > 1))
                    {
                        errors.Add(new Error() { Code = "AMQ-DUPLICATE-001", Title = "Duplicate Connection", Message = "Each ActiveMQ connection must have a unique connection string." });
                    }

                    //Check unique key Name for AMQ
                    if (this.ActiveMQs.Where(t => !String.IsNullOrEmpty(t.Name))
                        .GroupBy(x => x.Name)
                        .Any(g => g.Count() > 1))
                    {
                        errors.Add(new Error() { Code = "AMQ-DUPLICATE-002", Title = "Duplicate Configuration Name", Message = "Each ActiveMQ configuration must have a unique name." });
                    }
                }

                //Check unique key for exclude filter for AMQ
                foreach (var amq in this.ActiveMQs)
                {
                    // Each entry's ExcludeFilters collection is read without a null check, so that
                    // collection must be present even when empty. Filters are only compared within
                    // one entry; the same filter may appear on different entries.
                    if (amq.ExcludeFilters.Where(t => !String.IsNullOrEmpty(t.Filter))
                        .GroupBy(x => x.Filter)
                        .Any(g => g.Count() > 1))
                    {
                        errors.Add(new Error() { Code = "AMQ-DUPLICATE-003", Title = "Duplicate Exclude Filter", Message = "Each ActiveMQ exclude filter must be unique." });
                    }
                }
            }
            #endregion

            #region MSMQ

            // MSMQ entries are only checked for a repeated connection string and repeated exclude
            // filters. No name or GUID checks apply to them.
            if (this.MSMQs != null)
            {
                if (this.MSMQs.Count > 1)
                {
                    //Check unique key ConnectionString for MSMQ
                    if (this.MSMQs.Where(t => !String.IsNullOrEmpty(t.ConnectionString))
                        .GroupBy(x => x.ConnectionString)
                        .Any(g => g.Count() > 1))
                    {
                        errors.Add(new Error() { Code = "MSMQ-DUPLICATE-001", Title = "Duplicate Connection String", Message = "Each MSMQ connection string must be unique." });
                    }
                }

                //Check unique key for exclude filter for MSMQ
                foreach (var msmq in this.MSMQs)
                {
					// Blank filters are ignored, and the rest are compared case-sensitively within
					// this entry only.
					if (msmq.ExcludeFilters.Where(t => !String.IsNullOrEmpty(t.Filter))
						.GroupBy(x => x.Filter)
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "MSMQ-DUPLICATE-002", Title = "Duplicate Exclude Filter", Message = "Each MSMQ exclude filter must be unique." });
					}
				}
			}
            #endregion

            #region Service Bus

            if (this.ServiceBuses != null)
            {
                // SB-DUPLICATE-001 only looks for a repeated SubscriptionId across entries. An
                // invalid or missing SubscriptionId is reported separately per entry, as
                // SB-INVALID-002.
                if (this.ServiceBuses.Count > 1)
                {
                    //Check unique key SubscriptionId for Service Bus
                    if (this.ServiceBuses.Where(sb => !String.IsNullOrEmpty(sb.SubscriptionId))
                        .GroupBy(x => x.SubscriptionId)
                        .Any(g => g.Count() > 1))
                    {
                        errors.Add(new Error() { Code = "SB-DUPLICATE-001", Title = "Duplicate Subscription ID", Message = "Each Service Bus subscription ID must be unique." });
                    }
                }

                // This loop runs even for a single Service Bus entry, so the GUID checks and the
                // per-entry duplicate checks always apply.
                foreach (var sb in this.ServiceBuses)
                {
                    // Guid.TryParse returns false for a null or empty string, so a missing
                    // TenantId is reported here as not a valid GUID. The value is not checked for
                    // being present anywhere else.
                    if (!Guid.TryParse(sb.TenantId, out var _))
                    {
                        errors.Add(new Error() { Code = "SB-INVALID-001", Title = "Invalid Tenant ID", Message = $"The 'TenantId' for Service Bus '{sb.Name}' is not a valid GUID. Value: '{sb.TenantId}'" });
                    }

                    if (!Guid.TryParse(sb.SubscriptionId, out var _))
                    {
                        errors.Add(new Error() { Code = "SB-INVALID-002", Title = "Invalid Subscription ID", Message = $"The 'SubscriptionId' for Service Bus '{sb.Name}' is not a valid GUID. Value: '{sb.SubscriptionId}'" });
                    }

                    if (!Guid.TryParse(sb.ClientId, out var _))
                    {
                        errors.Add(new Error() { Code = "SB-INVALID-003", Title = "Invalid Client ID", Message = $"The 'ClientId' for Service Bus '{sb.Name}' is not a valid GUID. Value: '{sb.ClientId}'" });
                    }

					//Check unique key for queue exclude filter for Service Bus
					if (sb.QueueExcludeFilter.Where(t => !String.IsNullOrEmpty(t.Filter))
						.GroupBy(x => x.Filter)
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "SB-DUPLICATE-003", Title = "Duplicate Queue Exclude Filter", Message = "Each Service Bus queue exclude filter must be unique." });
					}

					//Check unique key for topic exclude filter for Service Bus
					if (sb.TopicExcludeFilter.Where(t => !String.IsNullOrEmpty(t.Filter))
						.GroupBy(x => x.Filter)
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "SB-DUPLICATE-004", Title = "Duplicate Topic Exclude Filter", Message = "Each Service Bus topic exclude filter must be unique." });
					}

					//Check unique key for resource group name for Service Bus
					if (sb.ResourceGroups.Where(t => !String.IsNullOrEmpty(t.Name))
						.GroupBy(x => x.Name.ToLower())
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "SB-DUPLICATE-005", Title = "Duplicate Resource Group Name", Message = "Each Service Bus resource group name must be unique." });
					}

					//Check unique key for specific queue for Service Bus
					if (sb.SpecificQueues.Select(sq => new { Ns = sq.ServiceBusName.ToLower(), Name = sq.QueueName.ToLower() })
						.GroupBy(x => x)
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "SB-DUPLICATE-006", Title = "Duplicate Specific Queue", Message = "Each specific Service Bus queue must be unique." });
					}

					//Check unique key for specific topic for Service Bus
					if (sb.SpecificTopics.Select(sq => new { Ns = sq.ServiceBusName.ToLower(), Name = sq.TopicName.ToLower() })
						.GroupBy(x => x)
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "SB-DUPLICATE-007", Title = "Duplicate Specific Topic", Message = "Each specific Service Bus topic must be unique." });
					}

					// SAS key namespaces and connection strings are only checked when UseSASKeys
					// is set. With it off, duplicate SAS keys on that entry go unreported.
					if (sb.UseSASKeys)
                    {
						//Check unique key NamespaceName for SAS Keys in Service Bus
						if (sb.SASKeys.Where(t => !String.IsNullOrEmpty(t.NamespaceName))
							.GroupBy(x => x.NamespaceName)
							.Any(g => g.Count() > 1))
						{
							errors.Add(new Error() { Code = "SB-DUPLICATE-008", Title = "Duplicate Namespace Name (SAS Key)", Message = "Each Service Bus namespace (SAS Key) must be unique." });
						}

						//Check unique key ConnectionString for SAS Keys in Service Bus
						if (sb.SASKeys.Where(t => !String.IsNullOrEmpty(t.ConnectionString))
							.GroupBy(x => x.ConnectionString)
							.Any(g => g.Count() > 1))
						{
							errors.Add(new Error() { Code = "SB-DUPLICATE-009", Title = "Duplicate Namespace Connection String (SAS Key)", Message = "Each Service Bus connection string (SAS Key) must be unique." });
						}
					}
				}
            }
            #endregion

            #region Anypoint MQ

            // AnypointMQ entries have no checks across entries. Only per-entry GUID format,
            // exclude filters and specific queues are validated.
            if (this.AnypointMQs != null)
            {
				foreach (var apq in this.AnypointMQs)
				{
					// A null or empty EnvironmentId fails TryParse and is reported as an invalid
					// GUID.
					if (!Guid.TryParse(apq.EnvironmentId, out var _))
					{
						errors.Add(new Error() { Code = "AP-INVALID-001", Title = "Invalid Environment ID", Message = $"The 'EnvironmentId' for AnypointMQ '{apq.Name}' is not a valid GUID. Value: '{apq.EnvironmentId}'" });
					}

					if (!Guid.TryParse(apq.OrganizationId, out var _))
					{
						errors.Add(new Error() { Code = "AP-INVALID-002", Title = "Invalid Organization ID", Message = $"The 'OrganizationId' for AnypointMQ '{apq.Name}' is not a valid GUID. Value: '{apq.OrganizationId}'" });
					}

					//Check unique key for exclude filter for Anypoint MQ
					if (apq.ExcludeFilters.Where(t => !String.IsNullOrEmpty(t.Filter))
						.GroupBy(x => x.Filter)
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "AP-DUPLICATE-003", Title = "Duplicate Exclude Filter", Message = "Each AnypointMQ exclude filter must be unique." });
					}

					//Check unique key for specific queue for Anypoint MQ
					if (apq.SpecificQueues.Where(t => !String.IsNullOrEmpty(t.Name))
						.GroupBy(x => x.Name.ToLower())
						.Any(g => g.Count() > 1))
					{
						errors.Add(new Error() { Code = "AP-DUPLICATE-004", Title = "Duplicate Specific Queue", Message = "Each specific AnypointMQ queue must be unique." });
					}
				}
			}
            #endregion

            // The result is valid only when no check added an error. Null lists count as nothing
            // to check, so an empty settings object is valid.
            return errors.Count == 0;
        }
    }
}
