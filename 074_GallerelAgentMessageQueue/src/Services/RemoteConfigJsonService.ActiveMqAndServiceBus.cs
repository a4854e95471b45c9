/*
 * Builds the form schemas for the ActiveMQ threshold settings and the Azure Service Bus section of
 * the agent's remote configuration UI, as one part of RemoteConfigJsonService.
 * GetActiveMqThresholdsTab assembles broker-level threshold fields plus two nested repeats:
 * per-queue overrides whose fields come from GetActiveMqSpecificQueuesSchema, and name filters
 * from GetActiveMqExcludeFilterSchema. SettingsMonitoringServiceBusConfigurationUI wraps one
 * repeat over Settings.Monitoring.ServiceBuses, and RepeatServiceBusesSchema builds the inner tabs
 * shown for each item. Fields bind by property names relative to the current repeat item, while
 * header templates address items through $index and $parent.$index.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

using QueueSettings = Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.Services;

/// <summary>
///     The remote configuration JSON generator service for Message Queue monitoring.
/// </summary>
public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
	/// <summary>
	/// Returns three separate parts rather than one list: the broker-level threshold fields, the
	/// SpecificQueues repeat and the ExcludeFilters repeat.
	/// </summary>
	private static (List<ISchema> schemaActiveMqs, SchemaRepeatWithTestId repeatActiveMqSpecificQueues, SchemaRepeatWithTestId repeatActiveMqExcludeFilters) GetActiveMqThresholdsTab()
	{
		// Accordion with one panel per specific queue. Its header reads the queue Name through
		// $parent.$index, the ActiveMQ entry, and $index, the queue within it. For the second
		// queue of the first broker it therefore resolves ActiveMQs[0].SpecificQueues[1].Name.
		var schemaRepeatActiveMqSpecificQueueContainers = new SchemaContainersWithTestId(ContainerType.accordion, $"{TestIdPrefix}monitoring-accordion-activemq-specificqueue");

		schemaRepeatActiveMqSpecificQueueContainers.AddSchemaInContainer("accordion-activemq-specificqueue",
			"Queue: {{$AutoField.this.Settings.Monitoring.ActiveMQs[$parent.$index].SpecificQueues[$index].Name}}",
			GetActiveMqSpecificQueuesSchema());

		// repeatProperty is relative, so the list lives under the current ActiveMQ item. New rows
		// are seeded from ActiveMqSpecificQueueModelTemplate.
		var repeatActiveMqSpecificQueues = new SchemaRepeatWithTestId(
			repeatProperty: "SpecificQueues",
			label: "Specific Queue Settings",
			description: "Settings for specific queues.",
			children: [schemaRepeatActiveMqSpecificQueueContainers],
			defaultValue: ActiveMqSpecificQueueModelTemplate,
			testId: $"{TestIdPrefix}activemq-repeat-specificqueues");

		// New filter rows start with Enabled set to true. The description gives users the rule
		// that a leading '!' switches a pattern from exclude to include-only.
		var repeatExcludeFilters = new SchemaRepeatWithTestId(
			repeatProperty: "ExcludeFilters",
			label: "Queue Filters",
			description: "RegEx pattern for filtering queues. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Examples: '^SYSTEM\\.' excludes items starting with SYSTEM. '^(?!PROD)' includes only items starting with PROD. Case insensitive.",
			children: GetActiveMqExcludeFilterSchema(),
			defaultValue: new QueueSettings.ExcludeFilter { Filter = string.Empty, Enabled = true },
			testId: $"{TestIdPrefix}activemq-repeat-excludefilters");

		// The select options come from ActiveMqEvaluationTypes, and key*1 coerces each key to a
		// number. The two count fields are tied to that select and to the integer of
		// EvaluationType.Fixed, given as a string, and accept 0 up to int.MaxValue. The time
		// fields allow an optional single-digit day prefix, so 23:59:59 and 7.12:30:59 match the
		// pattern while 24:00:00 and 12:60:00 do not.
		List<ISchema> schemaActiveMqs =
		[
			new SchemaSelect("EvaluationType", "Count Evaluation Type", "The type of evaluation to use based on the queue depth.", "(key*1) as value for (key,value) in $AutoField.values.ActiveMqEvaluationTypes"),
			new SchemaInputAttrMsgsWithTestId("WarningLimit", FieldType.Number, "Warning Count", "The number of messages above which a warning alert is triggered.", new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)QueueSettings.EvaluationType.Fixed).ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired(), $"{TestIdPrefix}activemq-broker-warningdepth"),
			new SchemaInputAttrMsgsWithTestId("ErrorLimit", FieldType.Number, "Error Count", "The number of messages above which an error alert is triggered.", new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)QueueSettings.EvaluationType.Fixed).ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired(), $"{TestIdPrefix}activemq-broker-errordepth"),
			new SchemaInputAttrMsgsWithTestId("WarningTimeSpan", FieldType.Text, "Warning TimeSpan", "The maximum age of the first message on the queue to trigger a warning alert.", new AttributeRequired { Required = true }, new MessageRequired(), $"{TestIdPrefix}activemq-broker-warningage") { ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$", ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss" },
			new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan", FieldType.Text, "Error TimeSpan", "The maximum age of the first message on the queue to trigger an error alert.", new AttributeRequired { Required = true }, new MessageRequired(), $"{TestIdPrefix}activemq-broker-errorage") { ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$", ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss" }
		];

		return (schemaActiveMqs, repeatActiveMqSpecificQueues, repeatExcludeFilters);
	}

	/// <summary>
	/// Field list shown inside each specific-queue panel. It mirrors the broker-level thresholds
	/// but adds Name and Description. Its time fields are not required, so a queue may leave them
	/// blank, while any value given is checked against the same time pattern as the broker fields.
	/// </summary>
	private static List<ISchema> GetActiveMqSpecificQueuesSchema()
	{
		List<ISchema> schemaActiveMqSpecificQueuesInRepeat =
		[
			new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Queue Name", "The exact name of the queue. If the queue name changes, update this configuration accordingly.", new AttributeRequired { Required = true }, new MessageRequired(), $"{TestIdPrefix}activemq-specificqueue-name"),
			new SchemaInputAttrMsgsWithTestId("Description", FieldType.TextArea, "Description", "A user-friendly short description for this specific queue configuration.", new AttributeRequired { Required = false }, new MessageRequired(), $"{TestIdPrefix}activemq-specificqueue-description"),
			new SchemaSelect("EvaluationType", "Evaluation Type", "The type of evaluation to use.", "(key*1) as value for (key,value) in $AutoField.values.ActiveMqEvaluationTypes"),
			new SchemaInputAttrMsgsWithTestId("WarningLimit", FieldType.Number, "Warning Count", "The number of messages above which a warning alert is triggered.", new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)QueueSettings.EvaluationType.Fixed).ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired(), $"{TestIdPrefix}activemq-specificqueue-warningdepth"),
			new SchemaInputAttrMsgsWithTestId("ErrorLimit", FieldType.Number, "Error Count", "The number of messages above which an error alert is triggered.", new AttrShowRequiredMaxMinOnSelect("EvaluationType", ((int)QueueSettings.EvaluationType.Fixed).ToString()) { Min = 0, Max = int.MaxValue }, new MessageRequired(), $"{TestIdPrefix}activemq-specificqueue-errordepth"),
			new SchemaInputAttrMsgsWithTestId("WarningTimeSpan", FieldType.Text, "Warning TimeSpan", "The maximum allowed timespan for the first message on the queue (format: days.hours:minutes:seconds, e.g., 7.12:30:59).", new AttributeRequired { Required = false }, new MessageRequired { Required = "Please provide a valid timestamp in the format: HH:mm:ss" }, $"{TestIdPrefix}activemq-specificqueue-warningage") { ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$", ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss" },
			new SchemaInputAttrMsgsWithTestId("ErrorTimeSpan", FieldType.Text, "Error TimeSpan", "The maximum allowed timespan for the first message on the queue (format: days.hours:minutes:seconds, e.g., 7.12:30:59).", new AttributeRequired { Required = false }, new MessageRequired { Required = "Please provide a valid timestamp in the format: HH:mm:ss" }, $"{TestIdPrefix}activemq-specificqueue-errorage") { ValidationPattern = @"^(\d\.)?([0-1]?[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]$", ValidationMessage = "The value must be a valid timestamp in the format: HH:mm:ss" }
		];

		return schemaActiveMqSpecificQueuesInRepeat;
	}

	/// <summary>
	///     Gets the schema for exclude filters.
	/// </summary>
	private static List<ISchema> GetActiveMqExcludeFilterSchema()
	{
		// Uses a plain SchemaContainers without a test id. Of the two fields, only the Enabled
		// checkbox carries a test id.
		var schemaContainers = new SchemaContainers(ContainerType.accordion);

		// The header shows a ban icon through ng-show only when the filter's Enabled flag is
		// false, followed by the Filter text. Its indices follow the same $parent.$index and
		// $index scheme as the specific-queue headers.
		schemaContainers.AddSchemaInContainer(
			"accordionActiveMQExclusions",
			"<span ng-show=\"!$AutoField.this.Settings.Monitoring.ActiveMQs[$parent.$index].ExcludeFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.ActiveMQs[$parent.$index].ExcludeFilters[$index].Filter}}",
			[
				new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this filter is active and will be applied.", $"{TestIdPrefix}activemq-excludefilter-enabled"),
				new SchemaInputAttrMsgs("Filter", FieldType.Text, "Filter Expression", "RegEx pattern for filtering. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Case insensitive.", new AttributeRequired { Required = true }, new MessageRequired { Required = "Regular expression filter is mandatory." })
			]);

		// The single accordion is wrapped in a list because the repeat takes its children as a
		// list of schemas.
		return [schemaContainers];
	}

	/// <summary>
	/// An instance method rather than static because the tab tree it pulls in through
	/// RepeatServiceBusesSchema reaches GetAdvancedTab, which reads AgentSettingsModel.
	/// </summary>
	private List<ISchema> SettingsMonitoringServiceBusConfigurationUI()
	{
		// Top-level accordion for the Service Bus list. Its header uses $index alone because
		// ServiceBuses is not nested inside another repeat, and the ng-show span marks disabled
		// configurations.
		var schemaRepeatServiceBusOptionContainers = new SchemaContainersWithTestId(ContainerType.accordion, TestIdPrefix + "accordion-servicebuses-root");

		schemaRepeatServiceBusOptionContainers.AddSchemaInContainer(
			"tabConfiguration",
			"<span ng-show=\"!$AutoField.this.Settings.Monitoring.ServiceBuses[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> <span></span> Configuration: {{$AutoField.this.Settings.Monitoring.ServiceBuses[$index].Name}}",
			[RepeatServiceBusesSchema()]);

		// Unlike the relative ActiveMQ repeats, repeatProperty here is a full path from the model
		// root. A newly added entry starts enabled, with queue and topic monitoring on and Fixed
		// evaluation. It warns at 100 messages or one day and errors at 500 or two days. Topic
		// defaults use one-minute time limits and Fixed delivery-count evaluation, warning at 5
		// deliveries and erroring at 9.
		ISchema repeatableServiceBuses =
			new SchemaRepeatWithTestId(
				repeatProperty: "Settings.Monitoring.ServiceBuses",
				label: "Azure Service Bus configurations",
				description: "List of Resource Groups to include in monitoring",
				children: [schemaRepeatServiceBusOptionContainers],
				defaultValue: new QueueSettings.ServiceBusOption
				{
					ConfigurationId = Guid.Empty,
					WarningLimit = 100,
					ErrorLimit = 500,
					WarningTimeSpan = TimeSpan.FromDays(1),
					ErrorTimeSpan = TimeSpan.FromDays(2),
					TopicDefault = new QueueSettings.QuotaTimeDeliveryLimit
					{
						WarningTimeSpan = TimeSpan.FromMinutes(1),
						ErrorTimeSpan = TimeSpan.FromMinutes(1),
						DeliveryCountEvaluationType = QueueSettings.EvaluationType.Fixed,
						ErrorDeliveryCount = 9,
						WarningDeliveryCount = 5,
						EvaluationType = QueueSettings.EvaluationType.None
					},
					TopicSubscriptionDefault = new QueueSettings.QuotaTimeDeliveryLimit
					{
						WarningTimeSpan = TimeSpan.FromMinutes(1),
						ErrorTimeSpan = TimeSpan.FromMinutes(1)
					},
					Enabled = true,
					EnabledQueueMonitoring = true,
					EnabledTopicMonitoring = true,
					EvaluationType = QueueSettings.EvaluationType.Fixed
				},
				testId: TestIdPrefix + "servicebus-repeat-ServiceBusOption");

		return [repeatableServiceBuses];
	}

	/// <summary>
	/// Inner accordion holding the six setting groups of one Service Bus item; panels are added in
	/// the order of the calls below.
	/// </summary>
	private ISchema RepeatServiceBusesSchema()
	{
		var schemaQueueTabContainer = new SchemaContainersWithTestId(ContainerType.accordion, TestIdPrefix + "servicebusconfigtabs-inner");

		schemaQueueTabContainer.AddSchemaInContainer("tabBasic", "<i class=\"far fa-gear\"></i> Basic", GetSbBasicTab());
		schemaQueueTabContainer.AddSchemaInContainer("tabServiceBusQueues", "<i class=\"far fa-sliders\"></i> Queue Thresholds", GetQueueThresholdsTab());
		schemaQueueTabContainer.AddSchemaInContainer("tabServiceBusTopics", "<i class=\"far fa-sliders\"></i> Topic Thresholds", GetTopicThresholdsTab());
		schemaQueueTabContainer.AddSchemaInContainer("tabServiceBusResourceGroups", "<i class=\"far fa-layer-group\"></i> Resource Groups", GetResourceGroupsTab());
		schemaQueueTabContainer.AddSchemaInContainer("tabAuthentication", "<i class=\"far fa-user-secret\"></i> Authentication", GetAuthenticationTab());
		// Passes the field name IntervalInSeconds and the fragment servicebuses, which yields the
		// test id TestIdPrefix + "servicebuses-interval".
		schemaQueueTabContainer.AddSchemaInContainer("tabServiceBusAdvanced", "<i class=\"far fa-wrench\"></i> Advanced settings", GetAdvancedTab("IntervalInSeconds", "servicebuses"));

		return schemaQueueTabContainer;
	}

	/// <summary>
	/// Static because its three fields are fixed. Name is required, while Description is not.
	/// </summary>
	private static List<ISchema> GetSbBasicTab() =>
	[
		new SchemaCheckboxOverrideWithTestId("Enabled", "Enable monitoring for the configured Service Bus", "Enable monitoring for the configured Service Bus", TestIdPrefix + "servicebuses-enabled"),
		new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Configuration Name", "Provide a user-friendly name for this configuration", new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "servicebuses-Name"),
		new SchemaInputAttrMsgsWithTestId("Description", FieldType.TextArea, "Description", "Provide a short description for this configuration", new AttributeRequired { Required = false }, new MessageRequired(), TestIdPrefix + "servicebuses-description")
	];

	/// <summary>
	/// Builds the optional per-source polling interval field; the field name and test id fragment
	/// come from the caller. Min follows the global Monitoring.IntervalInSeconds of
	/// AgentSettingsModel, and falls back to MinimumSourceIntervalValue when the model or its
	/// Monitoring is null. With a global interval of 60, for example, the minimum becomes 60 and
	/// the maximum stays int.MaxValue.
	/// </summary>
	private List<ISchema> GetAdvancedTab(string setting, string testIdName) =>
	[
		new SchemaInputAttrMsgsWithTestId(setting, FieldType.Number, "Source polling interval", "Polling interval for this source (in seconds). Optional; when set overrides the global polling interval. It should typically be a multiple of (and not lower than) the global setting - {{$AutoField.this.Settings.Monitoring.IntervalInSeconds}} seconds.", new AttributeRequiredMaxMin { Required = false, Min = AgentSettingsModel?.Monitoring?.IntervalInSeconds ?? MinimumSourceIntervalValue, Max = int.MaxValue }, new MessageRequired(), TestIdPrefix + testIdName + "-interval")
	];
}
