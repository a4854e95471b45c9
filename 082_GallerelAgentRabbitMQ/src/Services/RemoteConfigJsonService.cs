/*
 * Builds a JSON description of a RabbitMQ monitoring configuration form, which an AutoFields
 * renderer turns into tabs, accordions, repeated lists and validated inputs. GetSchema is the
 * entry point: it creates an AutoFieldsContainer that holds a StaticValues lookup set and one root
 * tab container. It then fills the tabs through a tree of private builder methods and serializes
 * the result with Newtonsoft.Json. Each builder returns a List<ISchema>, and shared helpers such
 * as LimitSettings take a property prefix, so one field set can bind either to a broker-level
 * object or to each entry of a repeated list. The static model templates are the starting values
 * for new repeated entries. AgentSettingsModel, when it is set before GetSchema runs, supplies the
 * lower bound for the per-broker polling interval.
 */
using Gallerel.Agent.RabbitMQ.Settings;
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
using Newtonsoft.Json;

namespace Gallerel.Agent.RabbitMQ.Services;

/// <summary>
/// Service class for handling adapter remote configurations.
/// </summary>
public class RemoteConfigJsonService : IRemoteConfigJsonService {

	private const string TestIdPrefix = "rmq-";
	/// <summary>
	/// Fallback minimum for a broker's own polling interval. GetBrokerAdvancedSettings uses it when
	/// AgentSettingsModel or its Monitoring interval is null, and it equals the Min of 60 on the
	/// global interval field in GetGeneralFields.
	/// </summary>
	private const int MinimumSourceIntervalValue = 60;

	/// <summary>
	/// Default value for each new broker entry in the Settings.Monitoring.Brokers repeat. A new
	/// broker starts enabled, points at a local management API on port 15672, uses a timeout of 10,
	/// and has disk and memory evaluation set to None. Queue age limits are 1 and 2 days under
	/// ComesFirst. IntervalInSeconds is null, so the global interval applies until the user sets
	/// one. The four empty lists let the nested repeats start with no entries. This is one shared
	/// static instance, so any change shows up in every generated schema.
	/// </summary>
	private static readonly RabbitMqBrokerSettings RabbitMqModelTemplate = new() {
		ConfigurationId = Guid.Empty,
		Enabled = true,
		Name = string.Empty,
		IntervalInSeconds = null,
		Description = string.Empty,
		ApiUri = "http://localhost:15672/api",
		Username = string.Empty,
		Password = string.Empty,
		Timeout = 10,
		QueueQuota = new QuotaTimeLimit {
			EvaluationType = EvaluationType.ComesFirst,
			WarningTimeSpan = new TimeSpan(1, 0, 0, 0),
			ErrorTimeSpan = new TimeSpan(2, 0, 0, 0),
			ErrorLimit = 0,
			WarningLimit = 0,
			WarningQuota = 0,
			ErrorQuota = 0,
		},
		FreeDisk = new Limit {
			EvaluationType = EvaluationType.None,
			WarningLimit = 500,
			ErrorLimit = 200,
		},
		FreeMemory = new QuotaLimit {
			EvaluationType = EvaluationType.None,
			WarningLimit = 0,
			ErrorLimit = 0,
			ErrorQuota = 45,
			WarningQuota = 50,
		},
		SpecificQueues = new List<SpecificQueue>(),
		SpecificFreeDisk = new List<SpecificFreeDisk>(),
		SpecificFreeMemory = new List<SpecificFreeMemory>(),
		ExcludeFilters = new List<ExcludeFilter>(),
	};

	/// <summary>
	/// Default for a new SpecificFreeDisk entry. It uses the same 500/200 MB numbers as the
	/// broker-level FreeDisk template, but with evaluation switched on as Fixed instead of None.
	/// </summary>
	private static readonly SpecificFreeDisk SpecificFreeDiskModelTemplate = new() {
		EvaluationType = EvaluationType.Fixed,
		WarningLimit = 500,
		ErrorLimit = 200,
		Name = string.Empty,
		Description = string.Empty,
	};

	/// <summary>
	/// Default for a new SpecificQueues entry. Every count, quota and time span starts at zero
	/// under ComesFirst, so the user fills in each value.
	/// </summary>
	private static readonly SpecificQueue SpecificQueueModelTemplate = new() {
		VirtualHostName = "/", // Default virtual host name which is always "/".
		Name = string.Empty,
		Description = string.Empty,
		EvaluationType = EvaluationType.ComesFirst,
		WarningLimit = 0,
		ErrorLimit = 0,
		WarningTimeSpan = TimeSpan.Zero,
		ErrorTimeSpan = TimeSpan.Zero,
		WarningQuota = 0,
		ErrorQuota = 0,
	};

	/// <summary>
	/// Default for a new SpecificFreeMemory entry, starting in Percent mode. In
	/// FreeMemoryLimitSettings the limit fields are tied to Fixed and the quota fields to Percent,
	/// so this mode selects the quota pair, which starts at 0 here.
	/// </summary>
	private static readonly SpecificFreeMemory SpecificFreeMemoryModelTemplate = new() {
		EvaluationType = EvaluationType.Percent,
		WarningLimit = 1024,
		ErrorLimit = 512,
		WarningQuota = 0,
		ErrorQuota = 0,
		Name = string.Empty,
		Description = string.Empty,
	};
	/// <summary>
	/// Read only by GetBrokerAdvancedSettings to set the interval minimum. It may be null, and only
	/// code in the same assembly can assign it.
	/// </summary>
	public AgentSettingsModel AgentSettingsModel { get; internal set; }

	/// <summary>
	/// Gets the schema for the remote configuration.
	/// </summary>
	/// <returns>The schema for the remote configuration.</returns>
	public string GetSchema() {
		// The lowercase values and schema keys become the JSON keys. The select fields read their
		// options through $AutoField.values.* expressions, so each of those names must match a
		// member of StaticValues.
		var g_schema = new AutoFieldsContainer {
			values = new StaticValues(),
			schema = new List<ISchema>()
		};

		// Root tab strip. Tabs are added in the order brokers, settings, then AI diagnostics; the
		// broker tab label counts entries through Settings.Monitoring.Brokers.length.
		var rootFields = new SchemaContainersWithTestId(
			ContainerType.Tabs,
			"rmq-tabs-root"
		);

		// The first tab is the main tab, it should always be present.
		rootFields.AddSchemaInContainer(
			"tabRabbitMQ",
			"<span title=\"Monitoring RabbitMQ Brokers\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 500 500\"><defs><style>.cls-2{fill:#f60;}</style></defs><g><path class=\"cls-2\" d=\"M417.4,211.4H296.1c-6.1,0-11-4.9-11-11V73.9c0-9.4-7.6-17-17-17h-43.3c-9.4,0-17,7.6-17,17 v125.7c0,6.5-5.3,11.8-11.8,11.8l-39.8,0.2c-6.6,0-11.9-5.3-11.9-11.9L144.7,74c0-9.4-7.6-17-17-17H84.5c-9.4,0-17,7.6-17,17v354c0,8.3,6.7,15.1,15,15.1h334.9c8.3,0,15.1-6.7,15.1-15.1V226.5C432.5,218.1,425.8,211.4,417.4,211.4z M360.6,344.3c0,10.9-8.8,19.7-19.7,19.7h-34.2c-10.9,0-19.7-8.8-19.7-19.7v-34.2c0-10.9,8.8-19.7,19.7-19.7h34.2c10.9,0,19.7,8.8,19.7,19.7V344.3z\"/></g></svg></span> RabbitMQ Brokers ({{$AutoField.this.Settings.Monitoring.Brokers.length}})",
			GetRabbitMQBrokers());

		// Settings tab, which holds its own nested tab strip from GetGlobalSettings.
		rootFields.AddSchemaInContainer(
			"tabSettings",
			"<i class=\"far fa-gear\"></i> Settings",
			GetGlobalSettings());

		// Both the label and the content of this tab come from AiDiagnosticsSchemaBuilder.
		rootFields.AddSchemaInContainer(
			"tabAIDiagnostics",
			AiDiagnosticsSchemaBuilder.GetTabLabel(),
			AiDiagnosticsSchemaBuilder.GetSchema());

		// The whole form hangs from this single root element.
		g_schema.schema.Add(rootFields);

		// Serialize to JSON
		string jsonString = JsonConvert.SerializeObject(g_schema);

		// A new schema, including a new StaticValues, is built and serialized on every call;
		// nothing is cached between calls.
		return jsonString;

	}

	/// <summary>
	/// Builds the inner tab strip of the Settings tab: Basic fields from GetGeneralFields, then the
	/// secret management fields.
	/// </summary>
	private List<ISchema> GetGlobalSettings() {

		var rootFields = new SchemaContainersWithTestId(
			ContainerType.Tabs,
			"rmq-tabs-settings"
		);

		rootFields.AddSchemaInContainer(
			"tabBasic",
			"<i class=\"far fa-cog\"></i> Basic",
			GetGeneralFields());

		rootFields.AddSchemaInContainer(
			"tabSecretManagement",
			"<i class=\"fas fa-shield-alt\"></i> Secret Management",
			GetSectetManagementFields());

		return new List<ISchema> { rootFields };
	}

	/// <summary>
	/// Returns two required selects, followed by a nested tab strip whose only tab holds the
	/// Windows certificate store fields. In the AngularJS-style option expression "key as value for
	/// (key,value) in ...", the dictionary key is the stored value and the dictionary value is the
	/// label shown.
	/// </summary>
	public List<ISchema> GetSectetManagementFields() {

		// Options come from StaticValues.EncryptionAlgorithmList, which has one entry, so the
		// stored value is its key.
		var defaultEncryptionAlgorithmIdField = new SchemaSelectAttrMsgs(
			"SecretManagement.DefaultAlgorithmId",
			"Encryption Algorithm",
			"Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
			"key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList",
			new AttributeRequired() { Required = true },
			new MessageRequired() { Required = "Please select a default encryption algorithm" }
			);

		// Options come from StaticValues.CertificateStoreList, which has one entry keyed
		// WindowsCertificateStore.
		var defaultCertificateStoreIdField = new SchemaSelectAttrMsgs(
			"SecretManagement.DefaultCertificateStoreId",
			"Certificate Store Location",
			"Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.",
			"key as value for (key,value) in $AutoField.values.CertificateStoreList",
			new AttributeRequired() { Required = true },
			new MessageRequired() { Required = "Please select a default certificate store" }
		);

		// The tab container is named for the Windows store, but it wraps all provider tabs of this
		// section.
		var windowsCertificateStore = new SchemaContainersWithTestId(
			ContainerType.Tabs,
			"rmq-tabs-secretmanagement"
		);

		windowsCertificateStore.AddSchemaInContainer(
			"tabWindowsCertificateStore",
			"<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store",
			GetWindowsCertificateStoreFields());

		// The main schema structure for the Secret Management settings
		var schema = new List<ISchema>
		{
			defaultEncryptionAlgorithmIdField,
			defaultCertificateStoreIdField,
			windowsCertificateStore
		};

		// Return the schema
		return schema;
	}

	/// <summary>
	/// The AutoGenerateCertificate checkbox drives the other four fields. Subject is bound with
	/// AttributeShowRequiredOnCheckbox set to true, and key size, validity and threshold are bound
	/// to false.
	/// </summary>
	private List<ISchema> GetWindowsCertificateStoreFields() {

		// Writes SecretManagement.AutoGenerateCertificate, the path that the following fields
		// reference in their checkbox attributes.
		var autoGenerateCertificate = new SchemaCheckboxOverrideWithTestId(
				"SecretManagement.AutoGenerateCertificate",
				"Automatically Manage Certificate",
				"When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
				"rmq-checkbox-windowscertificatestore-autogeneratecertificate"
			);

		// Tied to the checkbox value true. The description asks for a value starting with CN=, but
		// this schema only marks the field required and does not check that prefix.
		var subject = new SchemaInputAttrMsgsWithTestId(
			"SecretManagement.CertificateProvider.WindowsCertificateStore.Subject",
			FieldType.Input,
			"Subject Name (CN)",
			"The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
			new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true),
			new MessageRequired() { Required = "Certificate subject is required" },
			testId: "rmq-input-windowscertificatestore-subject"
		);

		// JSON object keys are strings, so "(key*1)" converts a key such as "2048" back to the
		// number 2048 before it is stored in KeySize.
		var keySize = new SchemaSelectAttrMsgs(
			"SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize",
			"Key Size",
			"Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
			"(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList",
			new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
			new MessageRequired() { Required = "Please select the certificate key size" }
		);

		// The value is tied to the checkbox value false. The bare MessageRequired() supplies no
		// custom text.
		var certificateValidityDays = new SchemaInputAttrMsgsWithTestId(
			"SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays",
			FieldType.Number,
			"Validity (Days)",
			"Number of days the generated certificate will be valid before expiration.",
			new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
			new MessageRequired(),
			testId: "rmq-input-windowscertificatestore-certificatevaliditydays"
		);

		// Same checkbox binding as the validity field, for the number of days before expiry.
		var expirationThresholdDays = new SchemaInputAttrMsgsWithTestId(
			"SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays",
			FieldType.Number,
			"Expiration Warning Threshold (Days)",
			"When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
			new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
			new MessageRequired(),
			testId: "rmq-input-windowscertificatestore-expirationthresholddays"
		);

		var schema = new List<ISchema>
		{
			autoGenerateCertificate,
			subject,
			keySize,
			certificateValidityDays,
			expirationThresholdDays,
		};

		// Return the schema
		return schema;
	}

	/// <summary>
	/// Binds to top-level configuration paths (Environment, AllowedHosts and a Serilog override)
	/// and to the global interval under Settings.Monitoring. The global interval must be at least
	/// 60, and the log level options come from the Serilog level names in StaticValues.LogLevels.
	/// </summary>
	private static List<ISchema> GetGeneralFields() {
		// Define the fields for the general tab
		List<ISchema> fields = new() {
			new SchemaInputAttrMsgsWithTestId(
				"Environment",
				FieldType.Input,
				"Environment",
				"Environment",
				new AttributeRequired { Required = true },
				new MessageRequired(),
				testId: "rmq-settings-environment"),
			new SchemaInputAttrMsgs(
				"Settings.Monitoring.IntervalInSeconds",
				FieldType.Number,
				"Global polling interval",
				"Set the polling interval in seconds",
				new AttributeRequiredMaxMin { Required = true, Max = int.MaxValue, Min = 60},
				new MessageRequired() { Required = "Polling interval is mandatory" }),

			new SchemaInputAttrMsgsWithTestId(
				"AllowedHosts",
				FieldType.Input,
				"Allowed Hosts",
				"Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
				new AttributeRequired { Required = true },
				new MessageRequired(),
				testId: "rmq-settings-allowedhosts"),
			
			new SchemaSelectAttrMsgs(
				"Serilog.LogLevel.MinimumLevel.Override.Gallerel",
				"Log Level",
				"Select the logging level for the agent",
				"key as value for (key,value) in $AutoField.values.LogLevels",
				new AttributeRequired { Required = true },
				new MessageRequired())
		};

		return fields;
	}

	/// <summary>
	/// One repeat over Settings.Monitoring.Brokers. Each entry renders through RepeatBrokersSchema,
	/// and a newly added entry starts from RabbitMqModelTemplate.
	/// </summary>
	private List<ISchema> GetRabbitMQBrokers() {

		var fields = new List<ISchema> {
			new SchemaRepeatWithTestId(
				"Settings.Monitoring.Brokers",
				"Broker configurations:",
				"List of RabbitMQ monitoring configurations",
				RepeatBrokersSchema(),
				defaultValue: RabbitMqModelTemplate,
				testId: "rmq-brokers-repeat")
		};

		return fields;
	}

	/// <summary>
	/// Property names inside a repeat entry are relative to that broker, such as "Name" or
	/// "FreeDisk.WarningLimit". Header expressions, however, use absolute paths indexed by $index.
	/// The six tabs are added in the order Basic, Disk, Memory, Queue, Authentication, Advanced.
	/// </summary>
	private List<ISchema> RepeatBrokersSchema() {

		var schemaToAdd = new SchemaContainersWithTestId(
			ContainerType.Tabs,
			"rmq-broker-tabs"
		);

		schemaToAdd.AddSchemaInContainer(
			"tabConnection",
			"<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Basic",
			GetConnection());

		schemaToAdd.AddSchemaInContainer(
			"tabDisk",
			"<span><i class=\"far fa-fw fa-hdd\" title=\"Disk settings\"></i></span> Disk",
			FreeDiskSettings());

		schemaToAdd.AddSchemaInContainer(
			"tabMemory",
			"<span><i class=\"far fa-fw fa-memory\" title=\"Memory settings\"></i></span> Memory",
			FreeMemorySettings());

		schemaToAdd.AddSchemaInContainer(
			"tabQueues",
			"<span><i class=\"far fa-fw fa-list\" title=\"Queue settings\"></i></span> Queue",
			GetQueues());

		schemaToAdd.AddSchemaInContainer(
			"tabAuthentication",
			"<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication",
			GetAuthentication());

		schemaToAdd.AddSchemaInContainer(
			"tabAdvanced",
			"<i class=\"far fa-fw fa-sliders-h\" title=\"Advanced settings\"></i> Advanced settings",
			GetBrokerAdvancedSettings());


		// Wraps the broker's tab strip in an accordion so each broker collapses under its own
		// header.
		var accordion = new SchemaContainersWithTestId(
			ContainerType.Accordion,
			"rmq-broker-accordion");

		// The ng-show span shows the red ban icon only when the broker's Enabled is false. The
		// header text then follows with the broker's Name.
		accordion.AddSchemaInContainer(
			"accordionServer",
			"<span ng-show=\"!$AutoField.this.Settings.Monitoring.Brokers[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Broker: {{$AutoField.this.Settings.Monitoring.Brokers[$index].Name}}",
			new List<ISchema> { schemaToAdd });


		return new List<ISchema> { accordion };
	}

	/// <summary>
	/// Advanced settings under the <c>Advanced</c> tab in <c>RepeatBrokersSchema</c>.
	/// </summary>
	private List<ISchema> GetBrokerAdvancedSettings() {
		// The Min value is fixed when the schema is built, not when the form is edited. For
		// example, if AgentSettingsModel.Monitoring.IntervalInSeconds is 120, the minimum is 120;
		// if either object is null, it falls back to 60. Because Required is false, leaving the
		// field empty keeps the template's null so the global interval applies.
		var fields = new List<ISchema>();

		// Source polling interval: Optional. When not set by the user, the global setting value applies.
		fields.Add(new SchemaInputAttrMsgsWithTestId(
			"IntervalInSeconds",
			FieldType.Number,
			"Source polling interval",
			"Polling interval for this source (in seconds). Optional; when set overrides the global polling interval. It should typically be a multiple of (and not lower than) the global setting - {{$AutoField.this.Settings.Monitoring.IntervalInSeconds}} seconds.",
			new AttributeRequiredMaxMin {
				Required = false,
				Min = AgentSettingsModel?.Monitoring?.IntervalInSeconds ?? MinimumSourceIntervalValue,
				Max = int.MaxValue
			},
			new MessageRequired(),
			testId: "rmq-broker-advanced-interval"));

		return fields;
	}

	/// <summary>
	/// Both fields are required. The password uses FieldType.hidden, so it is entered like the user
	/// name but not shown as plain text.
	/// </summary>
	private List<ISchema> GetAuthentication() {

		var fields = new List<ISchema> {
			new SchemaInputAttrMsgsWithTestId(
				"Username",
				FieldType.Input,
				"User name",
				"User name in use to authenticate the API connection",
				new AttributeRequired { Required=true},
				new MessageRequired() { Required = "User name is required" },
				testId: "rmq-broker-username"),

			new SchemaInputAttrMsgsWithTestId(
				"Password",
				FieldType.hidden,
				"Password",
				"Password for user",
				new AttributeRequired { Required=true},
				new MessageRequired() { Required = "Password is required" },
				testId: "rmq-broker-password")
		};

		return fields;
	}

	/// <summary>
	/// Builds the broker's Basic tab. Only Name, APIUri and Timeout are required, and Timeout is
	/// limited to 0 to 300 inclusive.
	/// </summary>
	private List<ISchema> GetConnection() {

		var fields = new List<ISchema> {
			new SchemaInputAttrMsgsWithTestId(
				"Enabled",
				FieldType.Checkbox,
				"Enable Monitoring",
				"When checked, the resources from this monitoring configuration are actively monitored",
				new AttributeRequired { Required = false },
				new MessageRequired(),
				testId: "rmq-broker-enabled"),

			new SchemaInputAttrMsgsWithTestId(
				"Name",
				FieldType.Input,
				"Display name",
				"Display name for this monitoring configuration (Application name)",
				new AttributeRequired { Required = true },
				new MessageRequired() { Required = "Broker name is required" },
				testId: "rmq-broker-name"),

			new SchemaInputAttrMsgsWithTestId(
				"Description",
				FieldType.TextArea,
				"Description",
				"User-friendly short description for this monitoring configuration",
				new AttributeRequired { Required = false },
				new MessageRequired(),
				testId: "rmq-broker-description"),

			new SchemaInputAttrMsgsWithTestId(
				"APIUri",
				FieldType.Input,
				"API Uri",
				"Address to the management URI (http://localhost:15672/api)",
				new AttributeRequired { Required=true},
				new MessageRequired() { Required = "API Address is required" },
				testId: "rmq-broker-apiuri"),

			new SchemaInputAttrMsgsWithTestId(
				"Timeout",
				FieldType.Number,
				"Timeout",
				"Max time to wait on API calls (0-300). Default=10",
				new AttributeRequiredMaxMin { Required = true, Min = 0, Max = 300},
				new MessageRequired() { Required = "Timeout is required" },
				testId: "rmq-broker-timeout")

		};

		return fields;
	}

	/// <summary>
	/// Builds the Queue tab. It holds the broker-wide queue limits, then a repeat of per-queue
	/// overrides, then a repeat of regex filters.
	/// </summary>
	private List<ISchema> GetQueues() {
		var fields = new List<ISchema>();

		// The prefix is joined straight onto each property, so "QueueQuota." plus "WarningLimit"
		// binds to QueueQuota.WarningLimit on the broker.
		fields.AddRange(LimitSettings("QueueQuota."));

		// Each queue override uses the same LimitSettings fields with an empty prefix, bound
		// directly on the SpecificQueues entry.
		fields.Add(new SchemaRepeatWithTestId(
				"SpecificQueues",
				"Specific Queue Settings",
				"",
				RepeatSpecificQueueSettingsSchema(),
				defaultValue: SpecificQueueModelTemplate,
				testId: "rmq-specific-queues-repeat"));

		// The default filter object is built fresh on each call rather than taken from a static
		// template, and it starts enabled with an empty expression.
		fields.Add(new SchemaRepeatWithTestId(
				"ExcludeFilters",
				"Queue Filters:",
				"List of RegEx expressions to either exclude or include (using a negative lookahead)",
				RepeatExcludeFilterSchema(),
				new ExcludeFilter { Filter = string.Empty, Enabled = true },
				testId: "rmq-exclude-filters-repeat"));

		return fields;
	}

	/// <summary>
	/// Broker-wide disk thresholds come first, followed by per-node overrides.
	/// </summary>
	private List<ISchema> FreeDiskSettings() {

		var fields = new List<ISchema>();

		// Binds to the broker's FreeDisk object; "disk space" only fills the select's description
		// text.
		fields.AddRange(FreeDiskLimitSettings("FreeDisk.", "disk space"));

		// A new node entry starts from SpecificFreeDiskModelTemplate.
		fields.Add(new SchemaRepeatWithTestId(
			"SpecificFreeDisk",
			"Specific nodes",
			"List of specific disk monitoring configurations",
			RepeatFreeDiskSpecificsSchema(),
			defaultValue: SpecificFreeDiskModelTemplate,
			testId: "rmq-specific-disk-repeat"));

		return fields;
	}

	/// <summary>
	/// Mirrors FreeDiskSettings for memory, using the broker's FreeMemory object and the
	/// SpecificFreeMemory list.
	/// </summary>
	private List<ISchema> FreeMemorySettings() {

		var fields = new List<ISchema>();

		// "memory space" only feeds the description text of the evaluation select.
		fields.AddRange(FreeMemoryLimitSettings("FreeMemory.", "memory space"));

		// A new node entry starts from SpecificFreeMemoryModelTemplate.
		fields.Add(new SchemaRepeatWithTestId(
			"SpecificFreeMemory",
			"Specific nodes",
			"List of specific memory monitoring configurations",
			RepeatMemorySpecificsSchema(),
			defaultValue: SpecificFreeMemoryModelTemplate,
			testId: "rmq-specific-memory-repeat"));

		return fields;
	}

	/// <summary>
	/// Takes name as a property prefix: "FreeDisk." at broker level or empty inside a node entry.
	/// The select offers only None and Fixed from FreeDiskEvaluationType. Both limits are tied to
	/// the integer of Fixed passed as text, so they belong to Fixed mode only.
	/// </summary>
	private List<ISchema> FreeDiskLimitSettings(string name, string text) {

		var fields = new List<ISchema> {

			new SchemaSelectAttrMsgs(
			name + "EvaluationType",
			"Evaluation Type",
			$"The type of monitoring evaluation to use for the free {text}",
			"(key*1) as value for (key,value) in $AutoField.values.FreeDiskEvaluationType",
			new AttributeRequired { Required = false },
			new MessageRequired { Required = "Evaluation Type is required" }
		),
		};

		// The testId is fixed, so the broker-level field and every node-level copy carry the same
		// id.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "WarningLimit",
			FieldType.Number,
			"Early Warning threshold (MB)",
			"The minimum amount of free disk space (before the RabbitMQ disk limit is met) to trigger the warning alert (for example, the RabbitMQ disk limit is 50 MB and the warning limit is 500 MB, trigger the warning when less than 550 MB is free)",
			new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", ((int)EvaluationType.Fixed).ToString()) {
					// Limits accept any value from 0 to int.MaxValue.
					Min = 0, Max = int.MaxValue },
			new MessageRequired { Required = "Early Warning Limit is required (global)" },
			testId: "rmq-disk-warning-limit"));

		// Per the description, with a 50 MB RabbitMQ disk limit and a 200 MB error limit, the
		// error is raised below 250 MB free.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "ErrorLimit",
			FieldType.Number,
			"Early Error threshold (MB)",
			"The minimum amount of free disk space (before the RabbitMQ disk limit is met) to trigger the error alert (for example, the RabbitMQ disk limit is 50 MB and the error limit is 200 MB, trigger the error when less than 250 MB is free)",
			new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", ((int)EvaluationType.Fixed).ToString()) {
					Min = 0, Max = int.MaxValue },
			new MessageRequired { Required = "Early Error Limit is required (global)" },
			testId: "rmq-disk-error-limit"));

		return fields;
	}

	/// <summary>
	/// Same prefix scheme as FreeDiskLimitSettings, but with three modes from
	/// FreeMemoryEvaluationType. The MB limits belong to Fixed and the percentage quotas to
	/// Percent, so each mode works with one pair of fields.
	/// </summary>
	private List<ISchema> FreeMemoryLimitSettings(string name, string text) {

		var fields = new List<ISchema> {

			new SchemaSelectAttrMsgs(
			name + "EvaluationType",
			"Evaluation Type",
			$"The type of monitoring evaluation to use for the free {text}",
			"(key*1) as value for (key,value) in $AutoField.values.FreeMemoryEvaluationType",
			new AttributeRequired { Required = false },
			new MessageRequired { Required = "Evaluation Type is required" }
		),
		};

		// Per the description, with a 2000 MB memory limit and 500 MB here, the warning is raised
		// above 1500 MB used.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "WarningLimit",
			FieldType.Number,
			"Early Warning threshold (MB)",
			"The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the warning alert (for example, the RabbitMQ memory limit is 2000 MB and the warning limit is 500 MB, trigger the warning when more than 1500 MB is used)",
			new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", ((int)EvaluationType.Fixed).ToString()) {
					Min = 0, Max = int.MaxValue },
			new MessageRequired { Required = "Warning Limit is required" },
			testId: "rmq-memory-warning-limit"));

		// Same rule for errors: with 2000 MB and 200 MB, the error is raised above 1800 MB used.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "ErrorLimit",
			FieldType.Number,
			"Early Error threshold (MB)",
			"The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the error alert (for example, the RabbitMQ memory limit is 2000 MB and the error limit is 200 MB, trigger the error when more than 1800 MB is used)",
			new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", ((int)EvaluationType.Fixed).ToString()) {
					Min = 0, Max = int.MaxValue },
			new MessageRequired { Required = "Error Limit is required" },
			testId: "rmq-memory-error-limit"));

		// Percent counterpart of the warning limit: 25% of a 2000 MB limit is 500 MB, giving the
		// same 1500 MB point.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "WarningQuota",
			FieldType.Number,
			"Early Warning threshold %",
			"The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the warning alert (for example, the RabbitMQ memory limit is 2000 MB and the warning limit is 25%, trigger the warning when more than 1500 MB is used)",
			new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", ((int)EvaluationType.Percent).ToString()) {
					Min = 0, Max = int.MaxValue },
			new MessageRequired { Required = "Warning Quota is required" },
			testId: "rmq-memory-warning-quota"));

		// With 10% of 2000 MB, the description gives an error above 1800 MB used.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "ErrorQuota",
			FieldType.Number,
			"Early Error threshold %",
			"The minimum amount of free memory (before the RabbitMQ memory limit is met) to trigger the error alert (for example, the RabbitMQ memory limit is 2000 MB and the error limit is 10%, trigger the error when more than 1800 MB is used)",
			new AttrShowRequiredMaxMinOnSelect(name + "EvaluationType", ((int)EvaluationType.Percent).ToString()) {
					Min = 0, Max = int.MaxValue },
			new MessageRequired { Required = "Error Quota is required" },
			testId: "rmq-memory-error-quota"));

		return fields;
	}

	/// <summary>
	/// Builds the content of one SpecificFreeDisk entry. In the header, $parent.$index picks the
	/// broker and $index picks the node within that broker's list.
	/// </summary>
	private List<ISchema> RepeatFreeDiskSpecificsSchema() {

		var accordion = new SchemaContainersWithTestId(
			ContainerType.Accordion,
			"rmq-specific-disk-accordion");

		// Node name and description are bound directly on the list entry.
		var fields = new List<ISchema> {
			new SchemaInputAttrMsgsWithTestId(
				"Name",
				FieldType.Input,
				"Name",
				"Name of the node for this specific disk configuration (rabbit@node1)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Node name is required (specific disk)" },
				testId: "rmq-disk-node-name"),

			new SchemaInputAttrMsgsWithTestId(
				"Description",
				FieldType.TextArea,
				"Description",
				"The user-friendly short description for this specific disk configuration",
				new AttributeRequired { Required = false },
				new MessageRequired(),
				testId: "rmq-disk-node-description"),
		};

		// An empty prefix binds EvaluationType, WarningLimit and ErrorLimit directly on the node
		// entry.
		fields.AddRange(FreeDiskLimitSettings(string.Empty, "disk space"));

		// The header reads "Node: " followed by the entry's Name, for example "Node:
		// rabbit@node1".
		accordion.AddSchemaInContainer(
			"accordionFreeDiskSpecifics",
			"Node: {{$AutoField.this.Settings.Monitoring.Brokers[$parent.$index].SpecificFreeDisk[$index].Name}}",
			fields);

		return new List<ISchema> { accordion };
	}

	/// <summary>
	/// Memory counterpart of RepeatFreeDiskSpecificsSchema, built from the same two-level index
	/// scheme.
	/// </summary>
	private List<ISchema> RepeatMemorySpecificsSchema() {

		var accordion = new SchemaContainersWithTestId(
			ContainerType.Accordion,
			"rmq-specific-memory-accordion");

		// Name is required; description is optional.
		var fields = new List<ISchema> {

			new SchemaInputAttrMsgsWithTestId(
				"Name",
				FieldType.Input,
				"Name",
				"Name of the node for this specific memory configuration ( rabbit@node1)",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Node name is required (specific memory)" },
				testId: "rmq-memory-node-name"),

			new SchemaInputAttrMsgsWithTestId(
				"Description",
				FieldType.TextArea,
				"Description",
				"The user-friendly short description for this specific memory configuration",
				new AttributeRequired { Required = false },
				new MessageRequired(),
				testId: "rmq-memory-node-description")
		};

		// An empty prefix puts all five memory threshold fields directly on the node entry.
		fields.AddRange(FreeMemoryLimitSettings(string.Empty, "memory space"));

		// The header shows the node name from SpecificFreeMemory of the current broker.
		accordion.AddSchemaInContainer(
			"accordionFreeMemorySpecifics",
			"Node: {{$AutoField.this.Settings.Monitoring.Brokers[$parent.$index].SpecificFreeMemory[$index].Name}}",
			fields);

		return new List<ISchema> { accordion };
	}

	/// <summary>
	/// Builds one SpecificQueues entry: its identity fields, then the full LimitSettings set bound
	/// on the entry itself.
	/// </summary>
	private List<ISchema> RepeatSpecificQueueSettingsSchema() {

		var accordion = new SchemaContainersWithTestId(
			ContainerType.Accordion,
			"rmq-specific-queue-accordion"
			);

		// Virtual host and queue name are both required, and together they make up the header
		// text.
		var fields = new List<ISchema> {

			new SchemaInputAttrMsgsWithTestId(
				"VirtualHostName",
				FieldType.Input,
				"Virtual Host Name",
				"Name of the Virtual Host",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Virtual Host Name is required." },
				testId: "rmq-queue-vhost"),

			new SchemaInputAttrMsgsWithTestId(
				"Name",
				FieldType.Input,
				"Name",
				"Name of the Queue",
				new AttributeRequired { Required = true },
				new MessageRequired { Required = "Name is required." },
				testId: "rmq-queue-name"),

			new SchemaInputAttrMsgsWithTestId(
				"Description",
				FieldType.TextArea,
				"Description",
				"A user friendly description for this specific queue Monitoring configuration",
				new AttributeRequired { Required = false } ,
				new MessageRequired(),
				testId: "rmq-queue-description"),
		};

		// An empty prefix binds the limit fields directly on each queue entry instead of on
		// QueueQuota.
		fields.AddRange(LimitSettings(string.Empty));
		
		// The header joins the virtual host and queue name with a slash. With the default vhost
		// "/" and a queue named orders, it reads "Id: //orders".
		accordion.AddSchemaInContainer(
			"accordionSpecificQueueManagerQueues",
			"Id: {{$AutoField.this.Settings.Monitoring.Brokers[$parent.$index].SpecificQueues[$index].VirtualHostName}}/{{$AutoField.this.Settings.Monitoring.Brokers[$parent.$index].SpecificQueues[$index].Name}}",
			fields);

		return new List<ISchema> { accordion };
	}

	/// <summary>
	/// The count select offers all four modes from StaticValues.EvaluationType. Count limits are
	/// tied to Fixed and ComesFirst, and percentage quotas to Percent and ComesFirst, so ComesFirst
	/// brings in all four. The two time spans stay required in every mode.
	/// </summary>
	private List<ISchema> LimitSettings(string name) {

		var fields = new List<ISchema> {
	
			new SchemaSelectAttrMsgs(
				name + "EvaluationType",
				"Count Evaluation Type",
				"The type of monitoring evaluation to use, based on the queue depth",
				"(key*1) as value for (key,value) in $AutoField.values.EvaluationType",
				new AttributeRequired { Required = false },
				new MessageRequired { Required = "Evaluation Type is required" }
			),
		};

		// Count threshold of messages in the queue for the warning alert.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "WarningLimit",
			FieldType.Number,
			"Warning Count",
			"The number of messages to go above on the queue to trigger the Warning alert",
			new AttributeShowRequiredOnSelect(name + "EvaluationType",
				((int)EvaluationType.Fixed).ToString(),
				((int)EvaluationType.ComesFirst).ToString()),
			new MessageRequired { Required = "Warning Limit is required" },
			testId: "rmq-queue-warning-limit"));

		// Count threshold for the error alert, tied to the same two modes as the warning count.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "ErrorLimit",
			FieldType.Number,
			"Error Count",
			"The number of messages to go above on the queue, to trigger the Error alert",
			new AttributeShowRequiredOnSelect(name + "EvaluationType",
				((int)EvaluationType.Fixed).ToString(),
				((int)EvaluationType.ComesFirst).ToString()),
			new MessageRequired { Required = "Error Limit is required" },
			testId: "rmq-queue-error-limit"));

		// Percentage counterpart of the warning count, tied to Percent and ComesFirst.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "WarningQuota",
			FieldType.Number,
			"Warning Count Limit %",
			"The percentage of messages to go above on the queue, to trigger the Warning alert",
			new AttributeShowRequiredOnSelect(name + "EvaluationType",
				((int)EvaluationType.Percent).ToString(),
				((int)EvaluationType.ComesFirst).ToString()),
			new MessageRequired { Required = "Warning Quota is required" },
			testId: "rmq-queue-warning-quota"));

		// Percentage counterpart of the error count.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "ErrorQuota",
			FieldType.Number,
			"Error Count Limit %",
			"The percentage of messages to go above on the queue, to trigger the Error alert",
			new AttributeShowRequiredOnSelect(name + "EvaluationType",
				((int)EvaluationType.Percent).ToString(),
				((int)EvaluationType.ComesFirst).ToString()),
			new MessageRequired { Required = "Error Quota is required" },
			testId: "rmq-queue-error-quota"));

		// Entered as text in TimeSpan form. The template's one day serializes as 1.00:00:00 with
		// Newtonsoft, which matches the days.hours:minutes:seconds shape given here.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "WarningTimeSpan",
			FieldType.Input,
			"Warning Time Span",
			"The longest allowed timespan for the oldest message (days.hours:minutes:seconds e.g 7.12:30:59)",
			new AttributeRequired { Required = true },
			new MessageRequired { Required = "Warning Time Span is required" },
			testId: "rmq-queue-warning-timespan"));

		// Same text format; the broker template default is two days, written as 2.00:00:00.
		fields.Add(new SchemaInputAttrMsgsWithTestId(name + "ErrorTimeSpan",
			FieldType.Input,
			"Error Time Span",
			"The longest allowed timespan for the oldest message (days.hours:minutes:seconds e.g 7.12:30:59)",
			new AttributeRequired { Required = true },
			new MessageRequired { Required = "Error Time Span is required" }, 
			testId: "rmq-queue-error-timespan"));

		return fields;
	}


	/// <summary>
	/// Builds one ExcludeFilters entry made of an enabled checkbox and a required regex expression.
	/// </summary>
	private List<ISchema> RepeatExcludeFilterSchema() {

		var accordion = new SchemaContainersWithTestId(
			ContainerType.Accordion,
			"rmq-exclude-filter-accordion");

		var fields = new List<ISchema> {
			new SchemaInputAttrMsgsWithTestId(
				"Enabled",
				FieldType.Checkbox,
				"Enabled",
				"When checked, this RegEx is in use",
				new AttributeRequired { Required = false },
				new MessageRequired(),
				testId: "rmq-filter-enabled"),

			new SchemaInputAttrMsgsWithTestId(
					"Filter",
					FieldType.Input,
					"Filter expression",
					"Provide a RegEx filter to exclude queues where there is a match",
					new AttributeRequired() { Required = true },
					new MessageRequired() { Required = "Filter is required" },
					testId: "rmq-filter-expression")
		};

		// The ng-hide span hides the ban icon while Enabled is true, so the icon marks disabled
		// filters; the filter text is appended after it.
		accordion.AddSchemaInContainer(
			"accordionsExcludeQueues",
			"<span ng-hide=\"$AutoField.this.Settings.Monitoring.Brokers[$parent.$index].ExcludeFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span>"
			+ " Filter: {{$AutoField.this.Settings.Monitoring.Brokers[$parent.$index].ExcludeFilters[$index].Filter}}",
			fields
			);

		return new List<ISchema> { accordion };
	}

	/// <summary>
	/// A <see cref="SchemaRepeat"/> that carries a <c>testId</c> for automated UI tests.
	/// </summary>
	public class SchemaRepeatWithTestId : SchemaRepeat {
		/// <summary>
		/// The lowercase name becomes the JSON key "testId". When no id is given, Newtonsoft's
		/// default settings write it as null.
		/// </summary>
		public string testId { get; set; }

		/// <summary>
		/// All arguments except testId go unchanged to the SchemaRepeat constructor.
		/// </summary>
		public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string testId = null)
			: base(repeatProperty, label, description, children, defaultValue) {
			this.testId = testId;
		}
	}

	/// <summary>
	/// A <see cref="SchemaContainers"/> that carries a <c>testId</c> for automated UI tests.
	/// </summary>
	public class SchemaContainersWithTestId : SchemaContainers {
		/// <summary>
		/// Same JSON key and default-null behaviour as in SchemaRepeatWithTestId.
		/// </summary>
		public string testId { get; set; }

		/// <summary>
		/// Only the container type goes to the base class; the id stays on this subclass.
		/// </summary>
		public SchemaContainersWithTestId(ContainerType containerType, string testId = null)
			: base(containerType) {
			this.testId = testId;
		}
	}

	/// <summary>
	/// A <see cref="SchemaInputAttrMsgs"/> that carries a <c>testId</c> for automated UI tests.
	/// </summary>
	public class SchemaInputAttrMsgsWithTestId : SchemaInputAttrMsgs {
		/// <summary>
		/// Same testId key as the other subclasses.
		/// </summary>
		public string testId { get; set; }

		/// <summary>
		/// Unlike the other two subclasses, testId has no default here, so every call site must
		/// name it.
		/// </summary>
		public SchemaInputAttrMsgsWithTestId(
			string property,
			FieldType fieldType,
			string label,
			string description,
			IAttribute attr,
			IMessage msgs,
			string testId)
			: base(property, fieldType, label, description, attr, msgs) {
			this.testId = testId;
		}
	}

	/// <summary>
	/// Lookup tables serialized under the container's values key. Select fields read them through
	/// expressions such as $AutoField.values.LogLevels, so their names act as a contract with those
	/// expressions. All tables are filled once, in the constructor.
	/// </summary>
	private class StaticValues : IValues {
		public Dictionary<string, string> CultureInfoList { get; } = new();
		/// <summary>
		/// Filled from the Serilog level names, each name serving as both key and label.
		/// </summary>
		public Dictionary<string, string> LogLevels { get; } = new();

		public Dictionary<string, string> AiProviders = new Dictionary<string, string>();
		public Dictionary<string, string> EncryptionAlgorithmList { get; } = new();
		public Dictionary<string, string> CertificateStoreList { get; set; } = new();
		public Dictionary<string, string> CertificateStoreLocationList { get; set; } = new();
		/// <summary>
		/// Newtonsoft writes these int keys as JSON strings, which is why the key size select
		/// multiplies by 1.
		/// </summary>
		public Dictionary<int, string> CertificateKeySizeList { get; set; } = new();
		/// <summary>
		/// Int keys give the stored evaluation values; the strings are only the labels shown.
		/// </summary>
		public Dictionary<int, string> EvaluationType { get; } = new();
		public Dictionary<int, string> FreeDiskEvaluationType { get; } = new();
		public Dictionary<int, string> FreeMemoryEvaluationType { get; } = new();

		public StaticValues() {
			// Enum.GetValues yields every LogEventLevel, and each name, such as Information, is
			// added as both key and label.
			foreach (var level in Enum.GetValues(typeof(Serilog.Events.LogEventLevel))) {
				LogLevels.Add(level.ToString(), level.ToString());
			}

			AiProviders.Add("Azure", "Azure OpenAI");
			AiProviders.Add("OpenAI", "OpenAI.com");
			AiProviders.Add("Ollama", "Ollama (Local)");

			// Assigning a get-only auto-property is allowed inside the constructor, and it
			// replaces the empty dictionary from the initializer.
			EncryptionAlgorithmList = new Dictionary<string, string> {
				{ "AES256-RSA-OAEP", "AES256-RSA-OAEP" }
			};

			CertificateStoreList = new Dictionary<string, string> {
				{ "WindowsCertificateStore", "Windows Certificate Store" }
			};

			CertificateStoreLocationList = new Dictionary<string, string> {
				{ "CurrentUser", "Current User" },
				{ "LocalMachine", "Local Machine" }
			};

			// The key is the bit count stored in KeySize; the label only adds guidance text.
			CertificateKeySizeList = new Dictionary<int, string> {
				{ 2048, "2048 - Minimum recommended" },
				{ 3072, "3072 - Good balance of security/performance" },
				{ 4096, "4096 - High security" },
				{ 7680, "7680 - Very high security (uncommon)" },
				{ 8192, "8192 - Maximum practical size" },
				{ 15360, "15360 - Extremely rare, mostly theoretical" }
			};

			// Labels use the enum names, except for ComesFirst, which gets friendlier text below.
			EvaluationType.Add(
				(int)Settings.EvaluationType.None,
				Settings.EvaluationType.None.ToString());

			EvaluationType.Add(
				(int)Settings.EvaluationType.Fixed,
				Settings.EvaluationType.Fixed.ToString());

			EvaluationType.Add(
				(int)Settings.EvaluationType.Percent,
				Settings.EvaluationType.Percent.ToString());

			// This mode enables both the count and percentage fields in LimitSettings.
			EvaluationType.Add(
				(int)Settings.EvaluationType.ComesFirst,
				"Which comes first (both)");

			// Disk offers only None and Fixed, so the disk limit fields can only be activated
			// through Fixed.
			FreeDiskEvaluationType.Add(
				(int)Settings.EvaluationType.None,
				Settings.EvaluationType.None.ToString());

			FreeDiskEvaluationType.Add(
				(int)Settings.EvaluationType.Fixed,
				Settings.EvaluationType.Fixed.ToString());

			// Memory offers None, Fixed and Percent but no ComesFirst, matching the two field
			// pairs in FreeMemoryLimitSettings.
			FreeMemoryEvaluationType.Add(
				(int)Settings.EvaluationType.None,
				Settings.EvaluationType.None.ToString());

			FreeMemoryEvaluationType.Add(
				(int)Settings.EvaluationType.Fixed,
				Settings.EvaluationType.Fixed.ToString());

			FreeMemoryEvaluationType.Add(
				(int)Settings.EvaluationType.Percent,
				Settings.EvaluationType.Percent.ToString());
		}
	}
}
