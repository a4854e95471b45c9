/*
 * Builds the form schemas for the web job monitoring settings, plus the fixed choice lists used by
 * dropdowns. Continuous jobs get a single on/off checkbox. Triggered jobs get an Enabled checkbox,
 * four default thresholds and a repeat of per-job overrides, each row shown as one accordion
 * panel. Small subclasses of the library schema and attribute types add a testId string or an
 * extra Ng string property. The builder methods are static and return new lists on each call, so
 * no state is shared between them or with StaticValues.
 */
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.AppServices;
using Gallerel.Agent.Azure.Settings.CosmosDB;

using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

using Serilog.Events;

using IValues = Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.IValues;

namespace Gallerel.Agent.Azure.Services
{
	/// <summary>
	/// Service for retrieving Agent remote configuration as JSON maps for AutoFields UI generation.
	/// </summary>
	public partial class RemoteConfigJsonService : IRemoteConfigJsonService
	{
		// =====================================================================
		// Azure Web Jobs
		// =====================================================================

		private static List<ISchema> SettingsWebJobsContinuousUI()
		{
			// Continuous jobs are only switched on or off here; this section sets no thresholds
			// for them.
			return
			[
				new SchemaCheckboxOverrideWithTestId(
					property: "WebJobsContinuous.Enabled",
					label: "Enable monitoring of continuous Web Jobs",
					description:
						"When checked, Continuous Web Jobs are included in the Monitoring (You must also include the hosted Resource Groups)",
					testId: "Gallerel.Agent.Azure-webjobscontinuous-enabled")
			];
		}

		/// <summary>
		/// The returned list is in display order: the Enabled checkbox, then four section-wide
		/// thresholds, then the repeat of specific jobs, which is built first and appended last.
		/// </summary>
		private static List<ISchema> SettingsWebJobsTriggeredUI()
		{
			// The accordion becomes the only child of the repeat, so each row a user adds is
			// rendered as one accordion panel holding the fields below.
			SchemaContainersWithTestId dynamicContainer = new SchemaContainersWithTestId(
				containerType: ContainerType.Accordion,
				testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjobs-accordion");

			// Child property names such as "Name" are relative to the current row. The title
			// template reads Name from row $index of SpecificWebJobs inside subscription
			// $parent.$index, so the panel heading follows the job name as it is typed. All seven
			// row fields carry AttributeRequired with Required = true, so they are required
			// whether or not the section checkbox is ticked. A time span such as 7.12:30:59 means
			// 7 days, 12 hours, 30 minutes and 59 seconds. The field type is plain Text, so this
			// schema only checks that a value is present.
			dynamicContainer
				.AddSchemaInContainer(
					id: "accordion-specificwebjob",
					title: "<span><i class=\"far fa-fw fa-clock\" title=\"Triggered WebJob\"></i></span> Web Job: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].WebJobsTriggered.SpecificWebJobs[$index].Name}}",
					children:
					[
						new SchemaInputAttrMsgsWithTestId(
							property: "Name",
							fieldType: FieldType.Text,
							label: "Web Job Name",
							description: "The name of the specific web job",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired(),
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-name"),

						new SchemaInputAttrMsgsWithTestId(
							property: "ResourceGroupName",
							fieldType: FieldType.Text,
							label: "Resource Group Name",
							description: "The name of the Resource Group with the App Service",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired { Required = "App Service Name is Required" },
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-resourcegroupname"),

						new SchemaInputAttrMsgsWithTestId(
							property: "WebSite",
							fieldType: FieldType.Text,
							label: "Web Site",
							description: "The name of the App Service where this specific web job is configured/running",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired { Required = "Web Site is Required" },
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-website"),

						new SchemaInputAttrMsgsWithTestId(
							property: "WarningTimeSpan",
							fieldType: FieldType.Text,
							label: "Warning Time Span",
							description: "The longest allowed timespan for last run (days.hours:minutes:seconds e.g 7.12:30:59)",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired { Required = "Warning Time Span" },
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-warningtimespan"),

						new SchemaInputAttrMsgsWithTestId(
							property: "ErrorTimeSpan",
							fieldType: FieldType.Text,
							label: "Error Time Span",
							description: "The longest allowed timespan for last run (days.hours:minutes:seconds e.g 7.12:30:59)",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired { Required = "Error Time Span" },
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-errortimespan"),

						new SchemaInputAttrMsgsWithTestId(
							property: "DurationWarning",
							fieldType: FieldType.number,
							label: "Duration Warning",
							description: "The longest allowed duration for Web Job in seconds (set value -1 to disable this check)",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired(),
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-durationwarning"),

						new SchemaInputAttrMsgsWithTestId(
							property: "DurationError",
							fieldType: FieldType.number,
							label: "Duration Error",
							description: "The longest allowed duration for Web Job in seconds (set value -1 to disable this check)",
							attr: new AttributeRequired { Required = true },
							msgs: new MessageRequired(),
							testId: "Gallerel.Agent.Azure-webjobstriggered-specificwebjob-durationerror")
					]);

			// The repeat binds to WebJobsTriggered.SpecificWebJobs. It passes a new
			// WebJobsTriggeredSpecificSettings as defaultValue, the starting value for a row.
			// description is passed as an empty string rather than null.
			SchemaRepeatWithTestId specificWebJobs = new SchemaRepeatWithTestId(
				repeatProperty: "WebJobsTriggered.SpecificWebJobs",
				label: "Specific Web Jobs",
				description: string.Empty,
				children:
				[
					dynamicContainer
				],
				defaultValue: new WebJobsTriggeredSpecificSettings(),
				testId: "Gallerel.Agent.Azure-webjobstriggered-repeat-specificwebjobs");

			// The four thresholds use AttributeShowRequiredOnCheckbox tied to
			// "WebJobsTriggered.Enabled", so their required state depends on that checkbox rather
			// than being fixed. Duration values are in seconds. For example, 600 allows runs of up
			// to 10 minutes, and -1 turns the check off.
			return
			[
				new SchemaCheckboxOverrideWithTestId(
					property: "WebJobsTriggered.Enabled",
					label: "Enable monitoring of triggered Web Jobs",
					description: "When checked, Triggered Web Jobs are included in the Monitoring (You must also include the hosted Resource Groups)",
					testId: "Gallerel.Agent.Azure-webjobstriggered-enabled"),

				new SchemaInputAttrMsgsWithTestId(
					property: "WebJobsTriggered.WarningTimeSpan",
					fieldType: FieldType.Text,
					label: "Last run interval Warning time Span",
					description: "The longest allowed timespan for last run in general format (days.hours:minutes:seconds e.g 7.12:30:59)",
					attr: new AttributeShowRequiredOnCheckbox(checkboxProperty: "WebJobsTriggered.Enabled"),
					msgs: new MessageRequired
					{
						Required = "Warning Time Span"
					},
					testId: "Gallerel.Agent.Azure-webjobstriggered-warningtimespan"),

				new SchemaInputAttrMsgsWithTestId(
					property: "WebJobsTriggered.ErrorTimeSpan",
					fieldType: FieldType.Text,
					label: "Last run interval Error time Span",
					description: "The longest allowed timespan last run in general format (days.hours:minutes:seconds e.g 7.12:30:59)",
					attr: new AttributeShowRequiredOnCheckbox(checkboxProperty: "WebJobsTriggered.Enabled"),
					msgs: new MessageRequired
					{
						Required = "Error Time Span"
					},
					testId: "Gallerel.Agent.Azure-webjobstriggered-errortimespan"),

				new SchemaInputAttrMsgsWithTestId(
					property: "WebJobsTriggered.DurationWarning",
					fieldType: FieldType.number,
					label: "Last run duration Warning",
					description: "The longest allowed run duration for the Web Job in seconds (set value -1 to disable this check)",
					attr: new AttributeShowRequiredOnCheckbox(checkboxProperty: "WebJobsTriggered.Enabled"),
					msgs: new MessageRequired
					{
						Required = "Duration Warning"
					},
					testId: "Gallerel.Agent.Azure-webjobstriggered-durationwarning"),

				new SchemaInputAttrMsgsWithTestId(
					property: "WebJobsTriggered.DurationError",
					fieldType: FieldType.number,
					label: "Last run duration Error",
					description: "The longest allowed run duration for the Web Job in seconds (set value -1 to disable this check)",
					attr: new AttributeShowRequiredOnCheckbox(checkboxProperty: "WebJobsTriggered.Enabled"),
					msgs: new MessageRequired
					{
						Required = "Duration Error"
					},
					testId: "Gallerel.Agent.Azure-webjobstriggered-durationerror"),

				specificWebJobs
			];
		}

		/// <summary>
		/// Map containing a added testId on Containers/ContainerType.
		/// </summary>
		public class SchemaContainersWithTestId : SchemaContainers
		{
			/// <summary>
			/// Holds the testId passed to the constructor. It is settable, so it can be changed
			/// after construction.
			/// </summary>
			public string testId { get; set; }

			/// <summary>
			/// testId is optional here and defaults to null, as it does for repeats. The input
			/// schema requires it as an argument.
			/// </summary>
			public SchemaContainersWithTestId(
				ContainerType containerType,
				string testId = null)
				: base(containerType)
			{
				this.testId = testId;
			}
		}

		/// <summary>
		/// Map containing a added testId on InputAttrMsgs. Used to generate Form Fields on UI.
		/// </summary>
		public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs
		{
			public string testId { get; set; }

			public SchemaInputAttrMsgsWithTestId(
				string property,
				FieldType fieldType,
				string label,
				string description,
				IAttribute attr,
				IMessage msgs,
				string testId)
				: base(property, fieldType, label, description, attr, msgs)
			{
				this.testId = testId;
			}
		}

		/// <summary>
		/// Map containing a added testId on Repeats. Used to generate Repeat Fields on UI.
		/// </summary>
		public class SchemaRepeatWithTestId : SchemaRepeat
		{
			public string testId { get; set; }

			/// <summary>
			/// Repeat Schema.
			/// </summary>
			public SchemaRepeatWithTestId(
				string repeatProperty,
				string label,
				string description,
				List<ISchema> children,
				object defaultValue,
				string testId = null) : base(repeatProperty, label, description, children, defaultValue)
			{
				this.testId = testId;
			}
		}

		/// <summary>
		/// Map containing a Change method added. Used to generate Checkbox Fields on UI.
		/// </summary>
		public class AttributeChange : AttributeRequired
		{
			/// <summary>
			/// Starts as an empty string rather than null, so reading it never yields null unless
			/// null is assigned.
			/// </summary>
			public string NgChange { get; set; } = string.Empty;
		}

		/// <summary>
		/// Map containing a RequiredDisabledOn method added. Used to generate Checkbox Fields on UI.
		/// </summary>
		public class AttributeRequiredDisabledOn : AttributeRequired
		{
			/// <summary>
			/// Also starts as an empty string. The class adds nothing to AttributeRequired except
			/// this property.
			/// </summary>
			public string NgDisabled { get; set; } = string.Empty;
		}

		/// <summary>
		/// Static values for dropdowns and enums - centralized for easier maintenance.
		/// </summary>
		private class StaticValues : IValues
		{
			/// <summary>
			/// Every list is filled here, so a new instance is complete as soon as it is
			/// constructed.
			/// </summary>
			public StaticValues()
			{
				LogLevels = [];
				// Each Serilog level is stored with its name as both key and label, for example
				// "Warning" to "Warning", in the enum's numeric order from Verbose to Fatal.
				foreach (object level in Enum.GetValues(typeof(LogEventLevel)))
				{
					LogLevels.Add(level.ToString(), level.ToString());
				}

				AiProviders = AiDiagnosticsSchemaBuilder.GetAiProviders();

				EncryptionAlgorithmList = new Dictionary<string, string>
				{
					{ "AES256-RSA-OAEP", "AES256-RSA-OAEP" }
				};

				CertificateStoreList = new Dictionary<string, string>
				{
					{ "WindowsCertificateStore", "Windows Certificate Store" },
					{ "FileCertificateStore", "File Certificate Store" },
					{ "ApiCertificateStore", "API Certificate Store" }
				};

				CertificateStoreLocationList = new Dictionary<string, string>
				{
					{ "CurrentUser", "Current User" },
					{ "LocalMachine", "Local Machine" }
				};

				// Keys are key sizes in bits stored as ints. The text after each number is only
				// the display label.
				CertificateKeySizeList = new Dictionary<int, string>
				{
					{ 2048,  "2048 - Minimum recommended" },
					{ 3072,  "3072 - Good balance of security/performance" },
					{ 4096,  "4096 - High security" },
					{ 7680,  "7680 - Very high security (uncommon)" },
					{ 8192,  "8192 - Maximum practical size" },
					{ 15360, "15360 - Extremely rare, mostly theoretical" }
				};

				// Keys are minutes: 60 is 1 hour, 1440 (24×60) is 1 day, 10080 (7×1440) is 7 days
				// and 40320 (28×1440) is 28 days.
				LookbackTimeSpanList = new Dictionary<int, string>
				{
					{ 5, "5 Minutes" },
					{ 15, "15 Minutes" },
					{ 30, "30 Minutes" },
					{ 60, "1 Hour" },
					{ 360, "6 Hours" },
					{ 720, "12 Hours" },
					{ 1440, "1 Day" },
					{ 10080, "7 Days" },
					{ 40320, "28 Days" }
				};

				// An empty-string key supplies a "None" choice ahead of the four status names.
				InterimStatusCodeList = new Dictionary<string, string>
				{
					{ string.Empty, "None" },
					{ "OK", "OK" },
					{ "Warning", "Warning" },
					{ "Error", "Error" },
					{ "Information", "Information" }
				};

				// The stored values are the integers 1 and 2; "Created" and "Modified" are only
				// the labels shown.
				TimeEvaluationTypeList = new Dictionary<int, string>
				{
					{ 1, "Created" },
					{ 2, "Modified" }
				};

				// The Dictionary copy constructor copies the entries, so changes to this list do
				// not alter CosmosDBMonitoringScript.EvaluationNames.
				CosmosDBScriptEvaluationList = new Dictionary<string, string>(CosmosDBMonitoringScript.EvaluationNames);
			}

			public Dictionary<string, string> LogLevels { get; }

			public Dictionary<string, string> AiProviders { get; }

			public Dictionary<string, string> EncryptionAlgorithmList { get; }

			public Dictionary<string, string> CertificateStoreList { get; set; }

			public Dictionary<string, string> CertificateStoreLocationList { get; set; }

			public Dictionary<int, string> CertificateKeySizeList { get; set; }

			public Dictionary<int, string> LookbackTimeSpanList { get; set; }

			public Dictionary<string, string> InterimStatusCodeList { get; set; }

			public Dictionary<int, string> TimeEvaluationTypeList { get; set; }

			public Dictionary<string, string> CosmosDBScriptEvaluationList { get; set; }
		}
	}
}
