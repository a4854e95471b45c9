/*
 * Builds the schema for the queue monitoring form of each Service Bus entry. The form has default
 * thresholds, a repeatable list of per-queue settings and a repeatable list of queue name filters.
 * The two accordion containers are built first, because each is then passed as the item container
 * of a SchemaRepeatWithTestId entry in the returned list. Threshold inputs are tied to a select
 * field's value through AttrShowRequiredMaxMinOnSelect, so one select such as EvaluationType
 * governs several inputs in the same scope. Headers and option lists are AngularJS expressions
 * read from $AutoField, so their property paths follow the layout of the settings object
 * (Settings.Monitoring.ServiceBuses and its nested lists).
 */
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.MessageQueue.Services
{
	/// <summary>
	/// Provides a RemoteConfigJSON service with schema for different sections
	/// </summary>
	public partial class RemoteConfigJsonService : IRemoteConfigJsonService
	{
		// Helper: returns the queue monitoring settings, including specific queue thresholds and queue filters
		private static System.Collections.Generic.List<ISchema> GetQueueThresholdsTab()
		{
			// The accordion's test id is TestIdPrefix plus a fixed suffix, as is every test id in
			// this file. Per-queue inputs use their own suffixes, for example
			// servicebuses-specificqueues-warningdepth for WarningLimit, while the default
			// WarningLimit uses servicebuses-warninglimit. Because of this, the two copies of a
			// field can be told apart by tests even though they share a field name.
			var specificQueuesContainer = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}monitoring-accordion-servicebuses-specificqueues");
			// In this AngularJS header, $parent.$index is the position of the enclosing Service
			// Bus entry and $index is the position of this queue, so the second queue of the first
			// bus reads ServiceBuses[0].SpecificQueues[1] and shows its ServiceBusName and
			// QueueName with a bar between them. In the select options, (key*1) turns the string
			// object key into a number before it is stored. Count inputs are tied to
			// EvaluationType values 1 and 3 and quota inputs to 2 and 3, so value 3 is the only
			// choice shared by both groups.
			specificQueuesContainer.AddSchemaInContainer("accordion-servicebuses-specificqueues", "<span><i class=\"far fa-fw fa-list\" title=\"ServiceBus Specific Queue\"></i></span> {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].SpecificQueues[$index].ServiceBusName}} | {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].SpecificQueues[$index].QueueName}}",
			[
				new SchemaInput("DeleteMessageOnResubmit", FieldType.Checkbox, "Delete Message on Resubmit", "Enable deletion of the original message after a successful resubmit operation. This setting can be overridden for individual resubmit operations."),
				// Service Bus Name
				new SchemaInputAttrMsgsWithTestId("ServiceBusName", FieldType.Text, "Service Bus Namespace", "Provide the name of the Service Bus Namespace", new AttributeRequired { Required = true },new MessageRequired { Required = "Service Bus Namespace is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-servicebusname"),
				// Queue Name
				new SchemaInputAttrMsgsWithTestId("QueueName", FieldType.Text, "Queue Name", "Provide the exact name of the Queue. Update this configuration if the queue name changes.",new AttributeRequired { Required = true },new MessageRequired { Required = "Queue Name is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-queuename"),
				// Queue Description
				new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "Provide a short description for this configuration", new AttributeRequired { Required = false },new MessageRequired(),$"{TestIdPrefix}servicebuses-specificqueues-description"),
				new SchemaSelectAttrMsgs("EvaluationType", "Count Evaluation Type", "The type of monitoring and evaluation being utilized for the Queue", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType", new AttributeRequired () { Required = true },new MessageRequired { Required = "Please select an evaluation type" }),

				new SchemaInputAttrMsgsWithTestId("WarningLimit", FieldType.Number, "Warning Count", "The number of messages to exceed on the queue to trigger a Warning alert", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 1.ToString(), 3.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired { Required = "Warning Count is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-warningdepth"),
				new SchemaInputAttrMsgsWithTestId("ErrorLimit", FieldType.Number, "Error Count", "The number of messages to exceed on the Queue to trigger an Error alert", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 1.ToString(), 3.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired { Required = "Error Count is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-errordepth"),
				new SchemaInputAttrMsgsWithTestId("WarningQuota", FieldType.Number, "Warning Count Limit %", "The percentage of messages to exceed on the Queue to trigger an Warning alert", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 2.ToString(), 3.ToString()){ Min = 0, Max = 100 },new MessageRequired { Required = "Warning quota is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-warningquota"),
				new SchemaInputAttrMsgsWithTestId("ErrorQuota", FieldType.Number, "Error Count Limit %", "The percentage of messages to exceed on the Queue to trigger an Error alert", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 2.ToString(), 3.ToString()){ Min = 0, Max = 100 },new MessageRequired { Required = "Error quota is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-errorquota"),
				new SchemaInputAttrMsgsWithTestId("WarningTimeSpan", FieldType.Text, "Warning TimeSpan","The age of the first message on the Queue to trigger a Warning alert", new AttributeRequired { Required = true },new MessageRequired { Required = "Warning TimeSpan is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-warningage"),
				new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan", FieldType.Text, "Error TimeSpan","The age of the first message on the Queue to trigger an Error alert", new AttributeRequired { Required = true },new MessageRequired { Required = "Error TimeSpan is mandatory." },$"{TestIdPrefix}servicebuses-specificqueues-errorage"),
				new SchemaInputAttrMsgsWithTestId("IgnoreDateTimeUtc", FieldType.Text, DeadLetterIgnoreLabel, DeadLetterIgnoreDescription,new AttributeRequired { Required = false },new MessageRequired(),$"{TestIdPrefix}servicebuses-specificqueues-ignoredatetimeutc"){
					// Unlike the TimeSpan inputs, which carry only a required flag, this optional
					// text input also has a validation pattern. It also has a custom message
					// giving the expected date/time layout with milliseconds and a UTC offset. The
					// pattern itself comes from the IgnoreDateValidationPattern constant, and the
					// label and help text come from shared constants rather than literals.
					ValidationPattern = IgnoreDateValidationPattern,
					ValidationMessage = "Enter date/time as yyyy-MM-ddTHH:mm:ss.fffK (e.g. 2026-01-30T11:05:46.129+00:00)."
				},
				new SchemaSelectAttrMsgs("AutoForwardLevel", "Auto-forwarding evaluation", "How an auto-forwarding queue is evaluated when active messages remain. Messages should drain to the forwarding target, so any that linger may indicate the target is unavailable. A quota, dead-letter, or configuration Error still takes precedence.", "(key*1) as value for (key,value) in $AutoField.values.AutoForwardEvaluationType", new AttributeRequired () { Required = true },new MessageRequired { Required = "Please select an auto-forwarding evaluation option" }),
				// Delivery Count Thresholds
				new SchemaSelect("DeliveryCountEvaluationType", "Delivery Count Evaluation", "Monitor message delivery count to detect potential poison messages or processing failures.", "(key*1) as value for (key,value) in $AutoField.values.DeliveryCountEvaluationType"),
				new SchemaInputAttrMsgsWithTestId("WarningDeliveryCount", FieldType.Number, "Warning Delivery Count", "Alert when the oldest message's delivery count reaches this value. Typically set to 50-70% of MaxDeliveryCount.", new AttrShowRequiredMaxMinOnSelect("DeliveryCountEvaluationType", 1.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired(),$"{TestIdPrefix}servicebuses-specificqueues-delcount-warning"),
				new SchemaInputAttrMsgsWithTestId("ErrorDeliveryCount", FieldType.Number, "Error Delivery Count", "Alert when the oldest message's delivery count reaches this value. Typically set to 80-90% of MaxDeliveryCount.", new AttrShowRequiredMaxMinOnSelect("DeliveryCountEvaluationType", 1.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired(),$"{TestIdPrefix}servicebuses-specificqueues-delcount-error"),
			]);

			// This is a second accordion for the per-bus queue filters. It is built separately
			// from the specific-queue accordion and becomes the item container of the
			// QueueExcludeFilter repeat at the end of the returned list.
			var excludeFilterContainer = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}monitoring-accordion-servicebuses-queueexcludefilter");
			// The header uses ng-show to display a red ban icon only while the filter's Enabled
			// flag is false, then the list icon and the filter expression. It is indexed by
			// $parent.$index and $index in the same way as the specific-queue header. Filter is
			// required and Enabled is a checkbox. The help text defines a leading '!' as switching
			// a pattern from excluding matches to including only matches.
			excludeFilterContainer.AddSchemaInContainer("accordion-servicebus-queueexcludefilter", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].QueueExcludeFilter[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> <span><i class=\"far fa-fw fa-list\" title=\"ServiceBus Exclude Queue Filter\"></i></span> {{$AutoField.this.Settings.Monitoring.ServiceBuses[$parent.$index].QueueExcludeFilter[$index].Filter}}",
			[
				new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this filter is active and will be applied.", $"{TestIdPrefix}servicebus-queueexcludefilter-enabled"),
				new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter Expression", "RegEx pattern for filtering. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Case insensitive.", 
					new AttributeRequired { Required = true }, new MessageRequired(),$"{TestIdPrefix}servicebuses-queueexcludefilter-filter")
			]);

			// The list holds, in this order: the enable checkbox, the default count, quota,
			// TimeSpan, auto-forwarding and delivery count settings, then the SpecificQueues and
			// QueueExcludeFilter repeats. Each repeat gets its container plus an initial object.
			// For SpecificQueues this is a SpecificQueue with empty names and description and
			// EvaluationType.Fixed, and for QueueExcludeFilter it is an ExcludeFilter with Enabled
			// set to true. Here DeliveryCountEvaluationType is explicitly not required, while the
			// per-queue copy is a plain SchemaSelect. At both levels the delivery count inputs are
			// tied to value 1.
			return new System.Collections.Generic.List<ISchema>
			{
				new SchemaCheckboxOverrideWithTestId("EnabledQueueMonitoring", "Enable Queue Monitoring", "When checked, queue monitoring is enabled",$"{TestIdPrefix}servicebuses-enabledqueuemonitoring"),
				new SchemaSelectAttrMsgs("EvaluationType", "Count Evaluation Type", "The type of monitoring and evaluation being utilized for the Queue", "(key*1) as value for (key,value) in $AutoField.values.EvaluationType", new AttributeRequired () { Required = true },new MessageRequired { Required = "Please select an evaluation type" }),
				new SchemaInputAttrMsgsWithTestId("WarningLimit", FieldType.Number, "Warning Count", "The number of messages to exceed on the queue to trigger a Warning alert", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 1.ToString(), 3.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired { Required = "Warning Count is mandatory." },$"{TestIdPrefix}servicebuses-warninglimit"),
				new SchemaInputAttrMsgsWithTestId("ErrorLimit", FieldType.Number, "Error Count", "The number of messages to exceed on the queue to trigger an Error alert", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 1.ToString(), 3.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired { Required = "Error Count is mandatory." },$"{TestIdPrefix}servicebuses-errorlimit"),

				new SchemaInputAttrMsgsWithTestId("WarningQuota", FieldType.Number, "Warning Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 2.ToString(), 3.ToString()){ Min = 0, Max = 100 },new MessageRequired { Required = "Warning quota is mandatory." },$"{TestIdPrefix}servicebuses-warningquota"),
				new SchemaInputAttrMsgsWithTestId("ErrorQuota", FieldType.Number, "Error Count Limit %", "Set the threshold quota value in percentage (0-100)", new AttrShowRequiredMaxMinOnSelect("EvaluationType", 2.ToString(), 3.ToString()){ Min = 0, Max = 100 },new MessageRequired { Required = "Error quota is mandatory." },$"{TestIdPrefix}servicebuses-errorquota"),
				new SchemaInputAttrMsgsWithTestId("WarningTimeSpan", FieldType.Text, "Warning TimeSpan", "The longest allowed timespan for the first message on {messagingSystemType} (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true },new MessageRequired { Required = "Warning TimeSpan is mandatory." },$"{TestIdPrefix}servicebuses-warningtimespan"),
				new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan", FieldType.Text, "Error TimeSpan", "The longest allowed timespan for the first message on {messagingSystemType} (days.hours:minutes:seconds e.g 7.12:30:59)", new AttributeRequired { Required = true },new MessageRequired { Required = "Error TimeSpan is mandatory." },$"{TestIdPrefix}servicebuses-errortimespan"),
				new SchemaSelectAttrMsgs("AutoForwardLevel", "Auto-forwarding evaluation (default)", "How an auto-forwarding queue is evaluated when active messages remain. Messages should drain to the forwarding target, so any that linger may indicate the target is unavailable. A quota, dead-letter, or configuration Error still takes precedence.", "(key*1) as value for (key,value) in $AutoField.values.AutoForwardEvaluationType", new AttributeRequired () { Required = true },new MessageRequired { Required = "Please select an auto-forwarding evaluation option" }),
				// Delivery Count threshold controls for queues
				new SchemaSelectAttrMsgs("DeliveryCountEvaluationType", "Delivery Count Evaluation (default)", "Enable or disable DeliveryCount threshold monitoring for queues", "(key*1) as value for (key,value) in $AutoField.values.DeliveryCountEvaluationType", new AttributeRequired { Required = false }, new MessageRequired { Required = "" }),
				new SchemaInputAttrMsgsWithTestId("WarningDeliveryCount", FieldType.Number, "Delivery Count Warning (default)", "The highest allowed delivery count of the oldest message.", new AttrShowRequiredMaxMinOnSelect("DeliveryCountEvaluationType", 1.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired(),$"{TestIdPrefix}servicebuses-warningdeliverycount"),
				new SchemaInputAttrMsgsWithTestId("ErrorDeliveryCount", FieldType.Number, "Delivery Count Error (default)", "The highest allowed delivery count of the oldest message.", new AttrShowRequiredMaxMinOnSelect("DeliveryCountEvaluationType", 1.ToString()){ Min = 0, Max = int.MaxValue },new MessageRequired(),$"{TestIdPrefix}servicebuses-errordeliverycount"),
				new SchemaRepeatWithTestId("SpecificQueues", "Specific Queue Settings", "Optional list of specific queues with dedicated thresholds",[specificQueuesContainer], new SpecificQueue{ QueueName = string.Empty,ServiceBusName = string.Empty, EvaluationType = EvaluationType.Fixed, Description = string.Empty }, $"{TestIdPrefix}servicebuses-specificqueues"),
				// Per-ServiceBus Queue Filter
				new SchemaRepeatWithTestId("QueueExcludeFilter", "Queue Filters", "RegEx pattern for filtering queues. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Examples: '^SYSTEM\\.' excludes items starting with SYSTEM. '^(?!PROD)' includes only items starting with PROD. Case insensitive.",[excludeFilterContainer],new ExcludeFilter() { Enabled = true},$"{TestIdPrefix}servicebuses-queueexcludefilter" ),
			};
		}
	}
}
