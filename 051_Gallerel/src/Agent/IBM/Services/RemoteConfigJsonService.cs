/*
 * Builds a nested form description for the agent's configuration page and serializes it to one
 * JSON string through Newtonsoft.Json, together with the option dictionaries in StaticValues. The
 * form is made of tab strips, accordions, repeated lists, text, number, password, select and
 * checkbox fields. GetSchema drives the build: it calls the monitoring, logging and settings
 * builders plus an external AI diagnostics builder. Each builder returns a fresh List<ISchema>
 * that becomes the children of a container through AddSchemaInContainer. Field paths inside a
 * repeat are relative to the repeated element, while label and option expressions reach out
 * through $AutoField.this and $AutoField.values. No state is shared between calls; each GetSchema
 * call builds new objects, including a new Guid in the default log source.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Libraries.Agent.Abstractions;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Gallerel.Agent.IBM.Models.Settings;

namespace Gallerel.Agent.IBM.Services
{
    /// <inheritdoc />
    public class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// Repeat schema that also carries a testId; the property is public, so the JsonConvert
        /// call in GetSchema writes it next to the inherited members. This class uses it for the
        /// queue manager, exclude filter, specific queue and log source lists.
        /// </summary>
        public class SchemaRepeatWithTestId : SchemaRepeat
        {
            /// <summary>
            /// The lower-case name is kept as the JSON key because GetSchema serializes with
            /// default settings and no contract resolver, so the key comes out exactly as "testId".
            /// </summary>
            public string testId { get; set; }

            /// <summary>
            /// Every argument except testId passes straight to SchemaRepeat. When testId is left
            /// null, default Newtonsoft settings still write the key with a null value.
            /// defaultValue is serialized as the repeat's default; in this class it is a fully
            /// built model instance such as QueueManager, ExcludeFilter, SpecificQueue or
            /// LogSource.
            /// </summary>
            public SchemaRepeatWithTestId(string repeatProperty, string label, string description, List<ISchema> children, object defaultValue, string testId = null) : base(repeatProperty, label, description, children, defaultValue)
            {
                this.testId = testId;
            }
        }

        /// <summary>
        /// Container schema with a testId; every tab strip and accordion in this class is built
        /// from it, each with a literal test id written out in full rather than built from
        /// TestIdPrefix.
        /// </summary>
        public class SchemaContainersWithTestId : SchemaContainers
        {
            public string testId { get; set; }

            /// <summary>
            /// containerType is ContainerType.Tabs or ContainerType.Accordion in each call here.
            /// Children are attached afterwards with AddSchemaInContainer, so a container only has
            /// content once those calls have run.
            /// </summary>
            public SchemaContainersWithTestId(ContainerType containerType, string testId = null) : base(containerType)
            {
                this.testId = testId;
            }
        }

        /// <summary>
        /// Select schema with a testId. Unlike the other two wrappers, testId has no default value
        /// here, so every caller must pass it; the two secret management selects pass null.
        /// </summary>
        public class SchemaSelectAttrMsgsWithTestId : SchemaSelectAttrMsgs
        {
            public string testId { get; set; }

            /// <summary>
            /// keyValueExpression is the option source expression. For example, "key as value for
            /// (key,value) in $AutoField.values.SSLCipherSpecs" stores each dictionary key and
            /// shows its value as the label.
            /// </summary>
            public SchemaSelectAttrMsgsWithTestId(
                string property,
                string label,
                string description,
                string keyValueExpression,
                IAttribute attr,
                MessageRequired msgs,
                string testId)
                : base(property, label, description, keyValueExpression, attr, msgs)
            {
                this.testId = testId;
            }
        }


        // Prefix applied by every metadata-driven schema (non-tabs elements).
        private const string TestIdPrefix = "Gallerel.Agent.IBM-";

        // tabs element test ids remain inline in SettingsMonitoringIBMMQConfigurationUI.

        /// <summary>
        /// Gets the JSON schema for configuration
        /// </summary>
        public string GetSchema()
        {
            // Schema for presentation and captions of fields
            var schema = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = new List<ISchema>()
            };

            // Root tab strip of the page. Its test id is a literal and does not go through
            // TestIdPrefix, so changing that constant leaves container ids as they are.
            var tab = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.IBM-tabs-root");
            // Each AddSchemaInContainer call takes a tab key, header HTML with an icon element,
            // and the child schema list. The builder runs right here, so each tab receives freshly
            // created field objects on every GetSchema call.
            tab.AddSchemaInContainer("tabMonitoring", "<i class=\"fas fa-eye\"></i> Monitoring", SettingsMonitoringIBMMQConfigurationUI());
            // The Logging tab follows the same layout as Monitoring: a global interval field, then
            // a repeat whose element is drawn as an accordion holding its own tab strip.
            tab.AddSchemaInContainer("tabLogging", "<i class=\"fas fa-file-alt\"></i> Logging", SettingsLoggingIBMMQConfigurationUI());
            // The Settings tab is itself a nested tab strip, built by GetGlobalSettings, which
            // holds the basic fields and the secret management fields.
            tab.AddSchemaInContainer("tabSettings", "<i class=\"fas fa-gear\"></i> Settings", GetGlobalSettings());
            // Both the header and the content of this tab come from AiDiagnosticsSchemaBuilder's
            // static methods, so this class only decides where that tab sits among the four.
            tab.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

            // The root list holds only this one tab strip; every other field and container hangs
            // somewhere below it.
            schema.schema.Add(tab);

            // Default Newtonsoft settings serialize public properties and public fields, so the
            // values object contributes each StaticValues dictionary, including the AiProviders
            // field. Dictionaries with int keys become JSON objects with string keys: 2048 becomes
            // "2048". That is why the key size and evaluation type option expressions multiply the
            // key by 1 to get a number back. TimeSpan values inside repeat defaults are written as
            // strings such as "1.00:00:00".
            return JsonConvert.SerializeObject(schema);
        }

        
        /// <summary>
        /// Gets the global settings schema
        /// </summary>
        private List<ISchema> GetGlobalSettings()
        {
            // This is a nested tab strip inside the Settings tab, with its own test id.
            var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.IBM-tabs-settings");

            // Basic Settings Tab
            tabs.AddSchemaInContainer("tabBasic", "<i class=\"fas fa-cog\"></i> Basic", GetGeneralFileds());

            // Secret Management Tab
            tabs.AddSchemaInContainer("tabSecretManagement", "<i class=\"fas fa-shield-alt\"></i> Secret Management",
                GetSectetManagementFields());

           
            // AddSchemaInContainer expects a child list, so the nested tab strip is wrapped in a
            // one-element list and becomes the whole content of the Settings tab.
            return new List<ISchema> { tabs };
        }

        /// <summary>
        /// Gets the secret management configuration fields
        /// </summary>
        public List<ISchema> GetSectetManagementFields()
        {
            // Required select for the default algorithm. The expression stores the key and shows
            // the value. EncryptionAlgorithmList has one entry whose key and label are the same
            // text, so the saved value equals what the user sees. testId is null, so this
            // element's test id serializes as null.
            var defaultEncryptionAlgorithm = new SchemaSelectAttrMsgsWithTestId(
                property: "SecretManagement.DefaultAlgorithmId",
                label: "Encryption Algorithm",
                description: "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).",
                keyValueExpression: "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList",
                attr: new AttributeRequired() { Required = true },
                msgs: new MessageRequired()
                {
                    Required = "Please select a default encryption algorithm"
                },
                testId: null
            );

            // Same pattern against CertificateStoreList. Choosing its single entry saves
            // "WindowsCertificateStore" while the label reads "Windows Certificate Store".
            var defaultCertificateStore = new SchemaSelectAttrMsgsWithTestId(
                property: "SecretManagement.DefaultCertificateStoreId",
                label: "Certificate Store Location",
                description: "Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.",
                keyValueExpression: "key as value for (key,value) in $AutoField.values.CertificateStoreList",
                attr: new AttributeRequired() { Required = true },
                msgs: new MessageRequired()
                {
                    Required = "Please select a default certificate store"
                },
                testId: null
            );

            // A one-tab strip nested under the secret management tab. The Windows certificate
            // store fields live in its only tab, so another store type would need another
            // AddSchemaInContainer call on this container.
            var windowsCertificateStoreTab = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.IBM-tabs-secretmanagement");
            windowsCertificateStoreTab.AddSchemaInContainer("tabWindowsCertificateStore", "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store",
                GetWindowsCertificateStoreFields());

            // The two selects come before the nested tab strip in the returned list.
            return new List<ISchema>() {
                defaultEncryptionAlgorithm,
                defaultCertificateStore,
                windowsCertificateStoreTab
            };
        }

        /// <summary>
        /// Builds the five certificate fields. Every field except the checkbox points its attribute
        /// at SecretManagement.AutoGenerateCertificate, so that one checkbox value drives the rest
        /// of the tab.
        /// </summary>
        private List<ISchema> GetWindowsCertificateStoreFields()
        {
                    // This checkbox's property path is repeated as a plain string in each
                    // AttributeShowRequiredOnCheckbox below. Renaming it means changing all four
                    // of those strings too.
                    var autoGenerateCertificate = new SchemaCheckboxOverrideWithTestId(
                        property: "SecretManagement.AutoGenerateCertificate",
                        label: "Automatically Manage Certificate",
                        description: "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
                        testId: TestIdPrefix + "checkbox-windowscertificatestore-autogeneratecertificate");

                    // This attribute gets true as its second argument, while key size, validity
                    // and threshold get false. The attribute type decides what that flag changes,
                    // so keep each flag with its field when reordering or copying these entries.
                    var autoGenerateCertificateSettings = new SchemaInputAttrMsgsWithTestId(
                        property: "SecretManagement.CertificateProvider.WindowsCertificateStore.Subject",
                        fieldType: FieldType.Text,
                        label: "Subject Name (CN)",
                        description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
                        attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true),
                        msgs: new MessageRequired() { Required = "Certificate subject is required" },
                        testId: TestIdPrefix + "input-windowscertificatestore-subject");

                    // Plain SchemaSelectAttrMsgs, whose option parameter is named options rather
                    // than keyValueExpression. CertificateKeySizeList has int keys that reach the
                    // client as strings. "(key*1)" turns "4096" back into the number 4096, so the
                    // saved key size is numeric.
                    var keySize = new SchemaSelectAttrMsgs(
                        property: "SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize",
                        label: "Key Size",
                        description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.",
                        options: "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList",
                        attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                        msgs: new MessageRequired() { Required = "Please select the certificate key size" });

                    // Number field for the validity period. Its MessageRequired is created without
                    // a Required text, unlike the subject and key size fields.
                    var keyValidity = new SchemaInputAttrMsgsWithTestId(
                        property: "SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays",
                        fieldType: FieldType.Number,
                        label: "Validity (Days)",
                        description: "Number of days the generated certificate will be valid before expiration.",
                        attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                        msgs: new MessageRequired(),
                        testId: TestIdPrefix + "input-windowscertificatestore-certificatevaliditydays");

                    // Same shape as the validity field, bound to ExpirationThresholdDays under the
                    // same WindowsCertificateStore path.
                    var daysBeforeExpirationToRenewal = new SchemaInputAttrMsgsWithTestId(
                        property: "SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays",
                        fieldType: FieldType.Number,
                        label: "Expiration Warning Threshold (Days)",
                        description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
                        attr: new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
                        msgs: new MessageRequired(),
                        testId: TestIdPrefix + "input-windowscertificatestore-expirationthresholddays");

                    // The checkbox comes first in the list, followed by the four fields that
                    // reference it.
                    return new List<ISchema>()
            {
                autoGenerateCertificate,
                autoGenerateCertificateSettings,
                keySize,
                keyValidity,
                daysBeforeExpirationToRenewal
            };
        }

        /// <summary>
        /// Gets the general settings fields
        /// </summary>
        private static List<ISchema> GetGeneralFileds()
        {

            // Four top-level settings fields whose property paths start at the root of the
            // configuration, not inside a repeat. The log level select reads LogLevels, whose keys
            // and labels are both Serilog level names. Picking "Warning" therefore stores the text
            // "Warning" under the Serilog minimum level override path.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Environment",
                    fieldType: FieldType.Text,
                    label: "Environment",
                    description: "Environment",
                    testId: TestIdPrefix + "settings-environment",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired()
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "AllowedHosts",
                    fieldType: FieldType.Text,
                    label: "Allowed Hosts",
                    description: "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
                    testId: TestIdPrefix + "settings-allowedhosts",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired()
                ),
                new SchemaSelect(
                    property: "Serilog.LogLevel.MinimumLevel.Override.Gallerel",
                    label: "Log Level",
                    description: "Log Level used for diagnostics logs",
                    options: "key as value for (key,value) in $AutoField.values.LogLevels"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "UseLazyLoading",
                    label: "Enable Lazy Loading",
                    description: "When checked, enables lazy loading and pagination for better performance with large configurations. Recommended for agents with many queue managers or queues.",
                    testId: TestIdPrefix + "settings-uselazyloading"
                )
            };
        }

        /// <summary>
        /// Gets the IBM MQ configuration UI schema
        /// </summary>
        private static List<ISchema> SettingsMonitoringIBMMQConfigurationUI()
        {

            // Accordion that wraps the per-queue-manager tabs. It is the single child of the
            // QueueManagers repeat below, so the fields inside it resolve against one queue
            // manager element at a time.
            var containerAccordionQueueManager = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-monitoring-accordion-queuemanager");
            // Five tabs in this order: Basic, Connection, Filters, Thresholds, Advanced. Each
            // builder returns properties such as "Port" or "PollTimeout" with no parent path.
            var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.IBM-tabs-queuemanager");
            tabs.AddSchemaInContainer("tabBasic", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetIBMMQBasicTab());
            tabs.AddSchemaInContainer("tabConnection", "<span><i class=\"far fa-fw fa-plug\" title=\"Connection\"></i></span> Connection", GetIBMMQConnectionTab());
            tabs.AddSchemaInContainer("tabFilters", "<span><i class=\"far fa-fw fa-filter\" title=\"Filter settings\"></i></span> Filters", GetIBMMQFilterTab());
            tabs.AddSchemaInContainer("tabThresholds", "<span><i class=\"far fa-fw fa-sliders-h\" title=\"Thresholds\"></i></span> Thresholds", GetIBMMQThresholdsTab());
            tabs.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-gear\" title=\"Advanced settings\"></i></span> Advanced", GetIBMMQAdvancedTab());

            // The header is an expression evaluated per element. $index selects the queue manager,
            // ng-show shows the ban icon only when that element's Enabled is false, and the braces
            // print its Name. For element 0 named QM1 with Enabled false, the header shows the
            // icon followed by "Queue Manager: QM1".
            containerAccordionQueueManager.AddSchemaInContainer(
                "accordion-queuemanager",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.QueueManagers[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Queue Manager: {{$AutoField.this.Settings.Monitoring.QueueManagers[$index].Name}}",
                new List<ISchema> { tabs }
            );

            // Top level of the monitoring tab: a global interval of at least 5 seconds, then the
            // QueueManagers repeat. The repeat's default QueueManager sets Port 1414 and
            // PollTimeout 110, inside the 5 to 600 range the Advanced tab enforces. Its Warning
            // and Error spans of one and two days serialize as "1.00:00:00" and "2.00:00:00", the
            // format the Thresholds text fields describe. Every Include flag is true except
            // IncludeMessageAge.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Settings.Monitoring.IntervalInSeconds",
                    fieldType: FieldType.Number,
                    label: "Update Source Interval (seconds)",
                    description: "Global polling interval for all IBM MQ Queue Managers",
                    attr: new AttributeRequiredMaxMin()
                    {
                        Max = int.MaxValue,
                        Min = 5,
                        Required = true
                    },
                    msgs: new MessageRequired { Required = "Interval is required" },
                    testId: TestIdPrefix + "global-interval"
                ),
                new SchemaRepeatWithTestId(
                    repeatProperty: "Settings.Monitoring.QueueManagers",
                    label: "Queue Managers",
                    description: "IBM MQ queue managers to monitor",
                    children: new List<ISchema> { containerAccordionQueueManager },
                    defaultValue: new QueueManager
                    {
                        Name = "New Queue Manager",
                        Enabled = true,
                        Port = 1414,
                        PollTimeout = 110, // 110 seconds default
                        FilterSystemEnabled = true,
                        UseSSL = false,
                        WarningTimeSpan = TimeSpan.FromDays(1),
                        ErrorTimeSpan = TimeSpan.FromDays(2),
                        IncludeLocalQueues = true,
                        IncludeRemoteQueues = true,
                        IncludeModelQueues = true,
                        IncludeAliasQueues = true,
                        IncludeClusterQueues = true,
                        IncludeChannels = true,
                        IncludeListeners = true,
                        IncludeTopics = true,
                        IncludeMessageAge = false
                    },
                    testId: TestIdPrefix + "repeat-queuemanagers"
                )
            };
        }
        /// <summary>
        /// Gets the IBM MQ basic tab fields
        /// </summary>
        private static List<ISchema> GetIBMMQBasicTab()
        {
            // Three fields relative to one queue manager element. Name feeds the accordion header
            // built in SettingsMonitoringIBMMQConfigurationUI, Enabled drives that header's ban
            // icon, and Description is explicitly not required.
            return new List<ISchema>
            {
                new SchemaCheckboxOverrideWithTestId(
                    property: "Enabled",
                    label: "Enable IBM MQ monitoring",
                    description: "When checked, monitor the specified IBM MQ queue manager",
                    testId: TestIdPrefix + "qm-enabled"
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Name",
                    fieldType: FieldType.Text,
                    label: "Display Name",
                    description: "Display name for the configuration of the specified Queue Manager",
                    testId: TestIdPrefix + "qm-name",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Queue Manager Display name is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Description",
                    fieldType: FieldType.TextArea,
                    label: "Description",
                    description: "Description for this configuration",
                    testId: TestIdPrefix + "qm-description",
                    attr: new AttributeRequired() { Required = false },
                    msgs: new MessageRequired())
            };
        }
        /// <summary>
        /// Gets the IBM MQ connection tab fields
        /// </summary>
        private static List<ISchema> GetIBMMQConnectionTab()
        {
            // Authentication accordion for a queue manager. Username and Password are tied to the
            // AuthenticationEnabled checkbox through AttributeShowRequiredOnCheckbox, and Password
            // uses the password field type.
            var authAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-qm-accordion-auth");
            // Single section keyed "accordion-auth". The logging connection tab uses the same key
            // string in a container with a different test id.
            authAccordion.AddSchemaInContainer("accordion-auth",
                "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication\"></i></span> Authentication",
                new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId(
                        property: "AuthenticationEnabled",
                        label: "Use Authentication",
                        description: "When checked, authenticate connection using the provided credentials",
                        testId: TestIdPrefix + "qm-authenabled"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Username",
                        fieldType: FieldType.Text,
                        label: "Username",
                        description: "The name of the 'User' account with proper access rights",
                        testId: TestIdPrefix + "qm-username",
                        attr: new AttributeShowRequiredOnCheckbox("AuthenticationEnabled", false),
                        msgs: new MessageRequired { Required = "Username is required when authentication is enabled" }),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Password",
                        fieldType: FieldType.password,
                        label: "Password",
                        description: "The password for the user",
                        testId: TestIdPrefix + "qm-password",
                        attr: new AttributeShowRequiredOnCheckbox("AuthenticationEnabled", false),
                        msgs: new MessageRequired { Required = "Password is required when authentication is enabled" })
                }
            );

            // Four required connection fields come first, then the auth accordion, then the SSL
            // group. The CipherSpec select and key repository are tied to UseSSL with
            // AttributeShowRequiredOnCheckbox. Peer name and certificate label use
            // AttributeShowOnCheckbox with an empty MessageRequired, so they carry no required
            // message. Cipher options are CipherSpecEnum names, stored and shown as the same text.
            // The 1414 port of a new entry comes from the repeat's default QueueManager, not from
            // this field.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Server",
                    fieldType: FieldType.Text,
                    label: "Server",
                    description: "Address of the Queue Manager",
                    testId: TestIdPrefix + "qm-server",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Address is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Port",
                    fieldType: FieldType.Number,
                    label: "Port",
                    description: "Set the Port number to use, the default is 1414",
                    testId: TestIdPrefix + "qm-port",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Port is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Manager",
                    fieldType: FieldType.Text,
                    label: "Queue Manager",
                    description: "Name of the Queue Manager",
                    testId: TestIdPrefix + "qm-manager",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Queue Manager name is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Channel",
                    fieldType: FieldType.Text,
                    label: "Channel",
                    description: "Channel name",
                    testId: TestIdPrefix + "qm-channel",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Channel is required" }
                ),
                authAccordion,
                // SSL Fields
                new SchemaCheckboxOverrideWithTestId(
                    property: "UseSSL",
                    label: "Use SSL/TLS",
                    description: "When checked, the active channel requires a TLS/SSL connection",
                    testId: TestIdPrefix + "qm-usessl"
                ),
                new SchemaSelectAttrMsgsWithTestId(
                    property: "SSLCipherSpec",
                    label: "SSL CipherSpec",
                    description: "Select the CipherSpec to use in the SSL conversation",
                    keyValueExpression: "key as value for (key,value) in $AutoField.values.SSLCipherSpecs",
                    testId: TestIdPrefix + "qm-sslcipherspec",
                    attr: new AttributeShowRequiredOnCheckbox("UseSSL", false),
                    msgs: new MessageRequired { Required = "SSL CipherSpec is required when using SSL" }),
                new SchemaInputAttrMsgsWithTestId(
                    property: "SSLKeyRepository",
                    fieldType: FieldType.Text,
                    label: "SSL Key Repository",
                    description: "Specify the Windows Certificate Store to use: '*SYSTEM' for system-wide store or '*USER' for current user store",
                    testId: TestIdPrefix + "qm-sslkeyrepository",
                    attr: new AttributeShowRequiredOnCheckbox("UseSSL", false),
                    msgs: new MessageRequired { Required = "SSL Key Repository is required when using SSL" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "SSLPeerNameProperty",
                    fieldType: FieldType.Text,
                    label: "SSL Peer Name Property",
                    description: "Accept only certificates with Distinguished Names matching these values",
                    testId: TestIdPrefix + "qm-sslpeername",
                    attr: new AttributeShowOnCheckbox("UseSSL"),
                    msgs: new MessageRequired {  }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "SSLCertificateLabel",
                    fieldType: FieldType.Text,
                    label: "SSL Certificate Label",
                    description: "The certificate's 'Friendly Name' from the Windows Certificate Store (e.g., 'ibmwebspheremq<username>')",
                    testId: TestIdPrefix + "qm-sslcertlabel",
                    attr: new AttributeShowOnCheckbox("UseSSL"),
                    msgs: new MessageRequired {  }
                )
            };
        }


        /// <summary>
        /// Gets the IBM MQ advanced tab fields with query optimization settings
        /// </summary>
        private static List<ISchema> GetIBMMQAdvancedTab()
        {
          
            // Poll Timeout
            var field1 = new SchemaInputAttrMsgsWithTestId(
                property: "PollTimeout",
                fieldType: FieldType.Number,
                label: "Poll Timeout",
                description: "The number of seconds to wait before timing out PCF queries to this Queue Manager. Increase this value (e.g., 300-600) for environments with 10,000+ queues. Default: 110 seconds",
                attr: new AttributeRequiredMaxMin()
                {
                    Required = true,
                    Max = 600,
                    Min = 5
                },
                msgs: new MessageRequired() { Required = "Poll Timeout is required (5-600 seconds)" },
                testId: TestIdPrefix + "qm-polltimeout"
            );

         
            // The Advanced tab holds one field, PollTimeout, limited to 5 to 600 seconds. The
            // repeat default of 110 lies inside that range, so a new queue manager meets the limit
            // without edits.
            return new List<ISchema>()
            {
                field1
            };
        }

        /// <summary>
        /// Gets the IBM MQ filter tab fields
        /// </summary>
        private static List<ISchema> GetIBMMQFilterTab()
        {
            // Accordion for each exclude filter entry; it is the only child of the ExcludeFilters
            // repeat at the end of this method.
            var containerAccordionExcludeFilters = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-accordion-excludefilters");
            // The filter repeat sits inside the queue manager repeat, so the header needs two
            // indexes: $parent.$index picks the queue manager and $index picks the filter. For the
            // second filter of the first queue manager, the expression reads
            // QueueManagers[0].ExcludeFilters[1].
            containerAccordionExcludeFilters.AddSchemaInContainer(
                "accordion-filter",
                "<span ng-show=\"!$AutoField.this.Settings.Monitoring.QueueManagers[$parent.$index].ExcludeFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.QueueManagers[$parent.$index].ExcludeFilters[$index].Filter}}",
                new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId(
                        property: "Enabled",
                        label: "Enabled",
                        description: "When checked, this filter entry is active",
                        testId: TestIdPrefix + "filter-enabled"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Filter",
                        fieldType: FieldType.Text,
                        label: "Filter expression",
                        description: "RegEx pattern for filtering resources. Prefix with '!' to INCLUDE only matching names, otherwise EXCLUDE matching names. Examples: '^SYSTEM\\.' excludes items starting with SYSTEM. | '!^PROD' includes only items starting with PROD. Case insensitive.",
                        testId: TestIdPrefix + "filter-expression",
                        attr: new AttributeRequired() { Required = true },
                        msgs: new MessageRequired { Required = "Filter expression is required" }
                    )
                }
            );

            // Checkboxes that choose which object types to collect come first, followed by the
            // filter repeat. Include Cluster Queues is a checkbox-typed input carrying
            // AttributeShowOnCheckbox("IncludeLocalQueues"), which ties it to the local queues
            // checkbox as its description requires. A new filter entry starts Enabled with an
            // empty Filter, and the required rule on Filter applies to that empty default.
            return new List<ISchema>
            {
                new SchemaCheckboxOverrideWithTestId(
                    property: "FilterSystemEnabled",
                    label: "Filter System Queues, Topics, Listeners and Channels",
                    description: "When checked, exclude items starting with 'SYSTEM.' (usually for internal use only)",
                    testId: TestIdPrefix + "qm-filtersystem"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeLocalQueues",
                    label: "Include Local Queues",
                    description: "When checked, monitor local queues (queues that physically exist on this queue manager)",
                    testId: TestIdPrefix + "qm-includelocalqueues"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeRemoteQueues",
                    label: "Include Remote Queues",
                    description: "When checked, monitor remote queue definitions (pointers to queues on other queue managers)",
                    testId: TestIdPrefix + "qm-includeremotequeues"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeModelQueues",
                    label: "Include Model Queues",
                    description: "When checked, monitor model queues (templates used to create dynamic queues)",
                    testId: TestIdPrefix + "qm-includemodelqueues"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeAliasQueues",
                    label: "Include Alias Queues",
                    description: "When checked, monitor alias queues (alternative names that point to queues or topics)",
                    testId: TestIdPrefix + "qm-includealiasqueues"
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "IncludeClusterQueues",
                    fieldType: FieldType.Checkbox,
                    label: "Include Cluster Queues (requires Local Queues)",
                    description: "When checked, monitor cluster queues (local queues that participate in a queue manager cluster). NOTE: Cluster queues ARE local queues with cluster membership, so 'Include Local Queues' must also be enabled for this to work.",
                    attr: new AttributeShowOnCheckbox("IncludeLocalQueues"),
                    msgs: new MessageRequired { },
                    testId: TestIdPrefix + "qm-includeclusterqueues"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeChannels",
                    label: "Include Channels",
                    description: "When checked, monitor IBM MQ channels (communication links between queue managers or clients)",
                    testId: TestIdPrefix + "qm-includechannels"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeListeners",
                    label: "Include Listeners",
                    description: "When checked, monitor IBM MQ listeners (processes that listen for incoming connections)",
                    testId: TestIdPrefix + "qm-includelisteners"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeTopics",
                    label: "Include Topics",
                    description: "When checked, monitor IBM MQ topics (publish/subscribe topic definitions)",
                    testId: TestIdPrefix + "qm-includetopics"
                ),
                new SchemaCheckboxOverrideWithTestId(
                    property: "IncludeMessageAge",
                    label: "Enable message age monitoring",
                    description: "When checked, track the oldest message in each queue. WARNING: This can significantly impact performance with large queue counts (50k+ queues). Message age queries may double total query time.",
                    testId: TestIdPrefix + "qm-includemessageage"
                ),
                new SchemaRepeatWithTestId(
                    repeatProperty: "ExcludeFilters",
                    label: "Filters",
                    description: "List of RegEx patterns to filter resources. By default, patterns EXCLUDE matching items. Prefix with '!' to INCLUDE only matching items (e.g., '!^PROD' includes only items starting with PROD)",
                    children: new List<ISchema> { containerAccordionExcludeFilters },
                    defaultValue: new ExcludeFilter
                    {
                        Enabled = true,
                        Filter = string.Empty
                    }
                    ,
                    testId: TestIdPrefix + "repeat-excludefilters"
                )
            };
        }
        /// <summary>
        /// Gets the IBM MQ thresholds tab fields
        /// </summary>
        private static List<ISchema> GetIBMMQThresholdsTab()
        {
            // Accordion for each specific queue override; it is the single child of the
            // SpecificQueues repeat built further down.
            var containerAccordionSpecificQueue = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-accordion-specificqueues");
            // Each specific queue starts with its own required Name and optional Description; the
            // threshold fields are appended after these two.
            var schemaAccordionSpecificQueueContainer = new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Name",
                    fieldType: FieldType.Text,
                    label: "Queue Name",
                    description: "Name of the Queue",
                    testId: TestIdPrefix + "queue-name",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Queue Name is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Description",
                    fieldType: FieldType.TextArea,
                    label: "Description",
                    description: "User friendly short description for this configuration",
                    testId: TestIdPrefix + "queue-description",
                    attr: new AttributeRequired() { Required = false },
                    msgs: new MessageRequired())
            };


            // With an empty prefix, the limit fields bind to the specific queue element itself.
            // The set holds two required time spans and a required EvaluationType select with int
            // keys ("key*1"). The count fields' select condition lists "1" and "3", and the quota
            // fields' condition lists "2" and "3". Those match the EvaluationType keys for Fixed,
            // Percent and both. Key 0, None, appears in neither list.
            schemaAccordionSpecificQueueContainer.AddRange(GetIBMMQLimitSettings(""));



            // The header expression uses $parent.$index for the queue manager and $index for the
            // specific queue, the same two-level pattern as the filter header.
            containerAccordionSpecificQueue.AddSchemaInContainer(
            "accordion-queue",
                "Name: {{$AutoField.this.Settings.Monitoring.QueueManagers[$parent.$index].SpecificQueues[$index].Name}}",
                schemaAccordionSpecificQueueContainer
            ); 

            // Whatever its name suggests, this list is the whole Thresholds tab:
            // queue-manager-level limits first, then the SpecificQueues repeat.
            var excludeFilterList = new List<ISchema>();
            // A second call with the same empty prefix builds new field objects bound to the queue
            // manager element. The two levels never share schema instances, although their
            // property names are identical and differ only in which element they bind to.
            excludeFilterList.AddRange(GetIBMMQLimitSettings(""));

            // Default for a new specific queue: an empty Name, which the required Name field then
            // flags. Its one- and two-day spans match those in the QueueManager default.
            excludeFilterList.Add(new SchemaRepeatWithTestId(
                repeatProperty: "SpecificQueues",
                label: "Specific Queue Settings",
                description: "Options for overriding global/default values on specific queues",
                children: new List<ISchema> { containerAccordionSpecificQueue },
                defaultValue: new SpecificQueue
                {
                    Name = string.Empty,
                    WarningTimeSpan = TimeSpan.FromDays(1),
                    ErrorTimeSpan = TimeSpan.FromDays(2)
                }
                ,
                testId: TestIdPrefix + "repeat-specificqueues"
            ));

            // The returned list becomes the Thresholds tab content in
            // SettingsMonitoringIBMMQConfigurationUI.
            return excludeFilterList;
        }

        /// <summary>
        /// Gets IBM MQ limit settings
        /// </summary>
        private static List<ISchema> GetIBMMQLimitSettings(string prefix)
        {
            // The prefix goes in front of both the property path and the test id. With "x." the
            // result is "x.WarningTimeSpan" and the test id
            // "Gallerel.Agent.IBM-x.warningtimespan". The only callers here pass "", so test ids
            // repeat between queue manager level and specific queue level.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: $"{prefix}WarningTimeSpan",
                    fieldType: FieldType.Text,
                    label: "Warning Time Span",
                    description: "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                    testId: TestIdPrefix + prefix + "warningtimespan",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Warning Time Span is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: $"{prefix}ErrorTimeSpan",
                    fieldType: FieldType.Text,
                    label: "Error Time Span",
                    description: "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59)",
                    testId: TestIdPrefix + prefix + "errortimespan",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Error Time Span is required" }
                ),
                new SchemaSelectAttrMsgsWithTestId(
                    property: $"{prefix}EvaluationType",
                    label: "Queue depth evaluation type",
                    description: "Select option for how to perform queue depth evaluation",
                    keyValueExpression: "key*1 as value for (key,value) in $AutoField.values.EvaluationType",
                    testId: TestIdPrefix + prefix + "evaluationtype",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Evaluation Type is required" }),

                new SchemaInputAttrMsgsWithTestId(
                    property: $"{prefix}WarningLimit",
                    fieldType: FieldType.Number,
                    label: "Warning Count",
                    description: "Set the threshold for maximum number of messages (disable by setting < 0)",
                    testId: TestIdPrefix + prefix + "warninglimit",
                    attr: new AttributeShowRequiredOnSelect($"{prefix}EvaluationType", "1", "3"),
                    msgs: new MessageRequired { Required = "Warning Limit is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: $"{prefix}ErrorLimit",
                    fieldType: FieldType.Number,
                    label: "Error Count",
                    description: "Set the threshold for maximum number of messages (disable by setting < 0)",
                    testId: TestIdPrefix + prefix + "errorlimit",
                    attr: new AttributeShowRequiredOnSelect($"{prefix}EvaluationType", "1", "3"),
                    msgs: new MessageRequired { Required = "Error Limit is required" }
                ),    
                new SchemaInputAttrMsgsWithTestId(
                    property: $"{prefix}WarningQuota",
                    fieldType: FieldType.Number,
                    label: "Warning Limit %",
                    description: "Set the threshold quota value in percentage (0-100)",
                    testId: TestIdPrefix + prefix + "warningquota",
                    attr: new AttributeShowRequiredOnSelect($"{prefix}EvaluationType", "2", "3"),
                    msgs: new MessageRequired { Required = "Warning Quota is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: $"{prefix}ErrorQuota",
                    fieldType: FieldType.Number,
                    label: "Error Limit %",
                    description: "Set the threshold quota value in percentage (0-100)",
                    testId: TestIdPrefix + prefix + "errorquota",
                    attr: new AttributeShowRequiredOnSelect($"{prefix}EvaluationType", "2", "3"),
                    msgs: new MessageRequired { Required = "Error Quota is required" }
                )
            };
        }

        // ==================== LOGGING UI METHODS ====================

        /// <summary>
        /// Gets the IBM MQ logging configuration schema for log source components
        /// </summary>
        private static List<ISchema> SettingsLoggingIBMMQConfigurationUI()
        {
            // Accordion wrapping the per-log-source tabs. It becomes the single child of the
            // LogSources repeat, so its field paths are relative to one log source.
            var containerAccordionLogSource = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-logging-accordion-logsource");

            // Create tabs for Log Source configuration
            var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.IBM-tabs-logsource");
            // Four tabs in order: Basic, Connection, Queues, Processing. Each builder returns
            // fresh field lists with paths relative to the log source element.
            tabs.AddSchemaInContainer("tabBasic", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic settings\"></i></span> Basic", GetLoggingGeneralTab());
            tabs.AddSchemaInContainer("tabConnection", "<span><i class=\"far fa-fw fa-plug\" title=\"Connection\"></i></span> Connection", GetLoggingConnectionTab());
            tabs.AddSchemaInContainer("tabQueues", "<span><i class=\"far fa-fw fa-inbox\" title=\"Queues\"></i></span> Queues", GetLoggingQueuesTab());
            tabs.AddSchemaInContainer("tabProcessing", "<span><i class=\"far fa-fw fa-cogs\" title=\"Processing\"></i></span> Processing", GetLoggingProcessingTab());

            // Same header pattern as the queue manager accordion, reading
            // Settings.Logging.LogSources[$index] instead. A log source named Orders with Enabled
            // false shows the ban icon and "Log Source: Orders".
            containerAccordionLogSource.AddSchemaInContainer(
                "accordion-logsource",
                "<span ng-show=\"!$AutoField.this.Settings.Logging.LogSources[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Log Source: {{$AutoField.this.Settings.Logging.LogSources[$index].Name}}",
                new List<ISchema> { tabs }
            );

            // A global interval with a minimum of 5, then the LogSources repeat. The default
            // LogSource polls every 60 seconds, inside the 30 to 300 range of the Queues tab, and
            // uses port 1414 and DefaultLogStatusCode -1. SSL, authentication and the direct
            // database are off. ConfigurationId is Guid.NewGuid(), evaluated while the schema is
            // built, so each GetSchema call serializes a different Guid as the default.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Settings.Logging.IntervalInSeconds",
                    fieldType: FieldType.Number,
                    label: "Update Source Interval (seconds)",
                    description: "How often to check which log sources are due for polling. Each log source has its own polling interval. Minimum value is 5 seconds. Set this to a small value (e.g., 5-10 seconds) if you have multiple log sources with different polling intervals.",
                    attr: new AttributeRequiredMaxMin()
                    {
                        Required = true,
                        Max = int.MaxValue,
                        Min = 5
                    },
                    msgs: new MessageRequired { Required = "Interval is required" },
                    testId: TestIdPrefix + "logging-global-interval"
                ),
                new SchemaRepeatWithTestId(
                    repeatProperty: "Settings.Logging.LogSources",
                    label: "Log Sources",
                    description: "IBM MQ log sources to consume IIB/ACE monitoring events from",
                    children: new List<ISchema> { containerAccordionLogSource },
                    defaultValue: new LogSource
                    {
                        Name = "New Log Source",
                        Enabled = true,
                        Port = 1414,
                        PollingInterval = 60,  // Default 60 seconds per log source
                        DefaultLogStatusCode = -1,
                        DefaultMessageTypeName = "Monitoring Event",
                        UseSSL = false,
                        AuthenticationEnabled = false,
                        UseConfigurationDatabase = false,
                        ConfigurationId = Guid.NewGuid()  // Auto-generate Configuration ID for new log sources
                    }
                    ,
                    testId: TestIdPrefix + "repeat-logsources"
                )
            };
        }

        /// <summary>
        /// Gets the logging general tab fields
        /// </summary>
        private static List<ISchema> GetLoggingGeneralTab()
        {
            // Basic log source fields. ConfigurationId is a required text field; the Guid in the
            // repeat default serializes as its hyphenated string form, which is what this text
            // field shows and edits.
            return new List<ISchema>
            {
                new SchemaCheckboxOverrideWithTestId(
                    property: "Enabled",
                    label: "Enable Log Source",
                    description: "When checked, consume IIB/ACE monitoring events from this IBM MQ queue",
                    testId: TestIdPrefix + "logsource-enabled"
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Name",
                    fieldType: FieldType.Text,
                    label: "Display Name",
                    description: "Display name for this log source configuration",
                    testId: TestIdPrefix + "logsource-name",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Log Source name is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "ConfigurationId",
                    fieldType: FieldType.Text,
                    label: "Configuration ID",
                    description: "Unique identifier for this log source. Used internally for message tracking and correlation. Auto-generated on creation.",
                    testId: TestIdPrefix + "logsource-configurationid",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Configuration ID is required" }
                )
            };
        }

        /// <summary>
        /// Gets the logging connection tab fields
        /// </summary>
        private static List<ISchema> GetLoggingConnectionTab()
        {
            // Mirrors the queue manager authentication accordion with log source test ids.
            // Username and Password are tied to AuthenticationEnabled, which the LogSource default
            // sets false.
            var authAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-logsource-accordion-auth");
            // The section key "accordion-auth" is the same string as in the queue manager tab. The
            // two containers differ by test id and by sitting in different repeats.
            authAccordion.AddSchemaInContainer("accordion-auth",
                "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication\"></i></span> Authentication",
                new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId(
                        property: "AuthenticationEnabled",
                        label: "Use Authentication",
                        description: "When checked, authenticate connection using the provided credentials",
                        testId: TestIdPrefix + "logsource-authenabled"),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Username",
                        fieldType: FieldType.Text,
                        label: "Username",
                        description: "Username for IBM MQ authentication",
                        testId: TestIdPrefix + "logsource-username",
                        attr: new AttributeShowRequiredOnCheckbox("AuthenticationEnabled", false),
                        msgs: new MessageRequired { Required = "Username is required when authentication is enabled" }),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "Password",
                        fieldType: FieldType.password,
                        label: "Password",
                        description: "Password for IBM MQ authentication",
                        testId: TestIdPrefix + "logsource-password",
                        attr: new AttributeShowRequiredOnCheckbox("AuthenticationEnabled", false),
                        msgs: new MessageRequired { Required = "Password is required when authentication is enabled" })
                }
            );

            // Four required connection fields followed by the auth accordion; this tab has no SSL
            // fields.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Server",
                    fieldType: FieldType.Text,
                    label: "Server",
                    description: "IBM MQ server hostname or IP address",
                    testId: TestIdPrefix + "logsource-server",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Server address is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Port",
                    fieldType: FieldType.Number,
                    label: "Port",
                    description: "IBM MQ listener port (default: 1414)",
                    testId: TestIdPrefix + "logsource-port",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Port is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Manager",
                    fieldType: FieldType.Text,
                    label: "Queue Manager",
                    description: "Name of the IBM MQ Queue Manager",
                    testId: TestIdPrefix + "logsource-manager",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Queue Manager name is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "Channel",
                    fieldType: FieldType.Text,
                    label: "Channel",
                    description: "Server connection channel name",
                    testId: TestIdPrefix + "logsource-channel",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Channel is required" }
                ),
                authAccordion
            };
        }

        /// <summary>
        /// Gets the logging queues tab fields
        /// </summary>
        private static List<ISchema> GetLoggingQueuesTab()
        {
            // The source queue and the backout queue are both required. PollingInterval is bounded
            // to 30 to 300 seconds for each source, and its required message states that same
            // range.
            return new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId(
                    property: "Queue",
                    fieldType: FieldType.Text,
                    label: "Source Queue",
                    description: "Queue name containing IIB/ACE monitoring events",
                    testId: TestIdPrefix + "logsource-queue",
                    attr: new AttributeRequired() { Required = true },
                    msgs: new MessageRequired { Required = "Queue name is required" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "BadMessages.QueueName",
                    fieldType: FieldType.Text,
                    label: "Backout Queue",
                    description: "Queue name for messages that fail processing. Required for logging to function.",
                    testId: TestIdPrefix + "logsource-badmessages-queuename",
                    attr: new AttributeRequired() { Required = true },  
                    msgs: new MessageRequired { Required = "Backout queue name is required for logging to function" }
                ),
                new SchemaInputAttrMsgsWithTestId(
                    property: "PollingInterval",
                    fieldType: FieldType.Number,
                    label: "Polling Interval (seconds)",
                    description: "How often to poll this queue for new messages (30-300 seconds). This is independent of other log sources - each source polls at its own interval.",
                    attr: new AttributeRequiredMaxMin() 
                    { 
                        Required = true,
                        Min = 30,
                        Max = 300,
                    },
                    msgs: new MessageRequired { Required = "Polling interval must be between 30 and 300 seconds" },
                    testId: TestIdPrefix + "logsource-pollinginterval"
                )
            }; 
        }

        /// <summary>
        /// Gets the logging processing tab fields
        /// </summary>
        private static List<ISchema> GetLoggingProcessingTab()
        {
            // Event mapping section: a required numeric LogAgentId plus two optional defaults.
            // DefaultLogStatusCode has Required = false and an empty message, and the LogSource
            // default gives it -1.
            var containerAccordionEventMapping = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-logsource-accordion-eventmapping");
            // This accordion has one section, and its header is static markup with no per-element
            // expression.
            containerAccordionEventMapping.AddSchemaInContainer("accordion-eventmapping",
                "<i class=\"far fa-fw fa-shuffle\"></i> Event Mapping",
                new List<ISchema>
                {
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAgentId",
                        fieldType: FieldType.Number,
                        label: "Log Agent ID",
                        description: "Gallerel Log Agent ID for this log source",
                        testId: TestIdPrefix + "logsource-logagentid",
                        attr: new AttributeRequired() { Required = true },
                        msgs: new MessageRequired { Required = "Log Agent ID is required" }
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "DefaultLogStatusCode",
                        fieldType: FieldType.Number,
                        label: "Default Log Status Code",
                        description: "Default log status code for messages (-1 means use status from message)",
                        testId: TestIdPrefix + "logsource-defaultlogstatuscode",
                        attr: new AttributeRequired() { Required = false },
                        msgs: new MessageRequired { }
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "DefaultMessageTypeName",
                        fieldType: FieldType.Text,
                        label: "Default Message Type Name",
                        description: "Default message type name for logging (empty = use value from message)",
                        testId: TestIdPrefix + "logsource-defaultmessagetypename",
                        attr: new AttributeRequired() { Required = false },
                        msgs: new MessageRequired { }
                    )
                }
            );


            // Log Destination Accordion
            var containerAccordionLogDestination = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.IBM-logsource-accordion-logdestination");
            // Log destination section. The two destination checkboxes point at each other: Use Log
            // API carries AttributeHideOnCheckbox("UseConfigurationDatabase") and Use Direct
            // Database carries AttributeHideOnCheckbox("LogAPI.UseLogApiUrl"). The base URL is
            // tied to UseLogApiUrl, and Protected is shown on it. The four client credential
            // fields need both LogApiIsProtected and UseLogApiUrl through the AND attribute. Scope
            // and IdpTokenEndpoint have no required message. The connection string uses the
            // password field type and is tied to UseConfigurationDatabase.
            containerAccordionLogDestination.AddSchemaInContainer("accordion-logdestination",
                "<i class=\"far fa-fw fa-paper-plane\"></i> Log Destination",
                new List<ISchema>
                {
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.UseLogApiUrl",
                        fieldType: FieldType.Checkbox,
                        label: "Use Log API",
                        description: "When checked, log events are written to the Log Database by going through the Log API. Cannot be used together with Direct Database.",
                        attr: new AttributeHideOnCheckbox("UseConfigurationDatabase"),
                        msgs: new MessageRequired { },
                        testId: TestIdPrefix + "logsource-uselogapiurl"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.LogApiBaseUrl",
                        fieldType: FieldType.Text,
                        label: "Log API Base URL",
                        description: "Base URL for your Log API. Example: http://{host}:{port}/LogAPI/",
                        attr: new AttributeShowRequiredOnCheckbox("LogAPI.UseLogApiUrl", false),
                        msgs: new MessageRequired { Required = "Log API Base URL is required" },
                        testId: TestIdPrefix + "logsource-logapibaseurl"
                    ),
                     new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.LogApiIsProtected",
                        fieldType: FieldType.Checkbox,
                        label: "Protected",
                        description: "When checked, OAuth 2.0 Client Credentials is used to authenticate when calling the Log API.",
                        attr: new AttributeShowOnCheckbox("LogAPI.UseLogApiUrl"),
                        msgs: new MessageRequired { },
                        testId: TestIdPrefix + "logsource-logapiisprotected"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.ClientId",
                        fieldType: FieldType.Text,
                        label: "Client ID",
                        description: "The public identifier for your application, issued by the identity provider (IDP).",
                        attr: new AttributeShowRequiredOnCheckboxesAND("LogAPI.LogApiIsProtected", "LogAPI.UseLogApiUrl"),
                        msgs: new MessageRequired { Required = "Client ID is required" },
                        testId: TestIdPrefix + "logsource-clientid"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.ClientSecret",
                        fieldType: FieldType.password,
                        label: "Client Secret",
                        description: "The confidential key used to authenticate your application with the IDP.",
                        attr: new AttributeShowRequiredOnCheckboxesAND("LogAPI.LogApiIsProtected", "LogAPI.UseLogApiUrl"),
                        msgs: new MessageRequired { Required = "Client Secret is required" },
                        testId: TestIdPrefix + "logsource-clientsecret"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.Scope",
                        fieldType: FieldType.Text,
                        label: "Scope",
                        description: "A space-separated list defining the level of access the client is requesting.",
                        attr: new AttributeShowRequiredOnCheckboxesAND("LogAPI.LogApiIsProtected", "LogAPI.UseLogApiUrl"),
                        msgs: new MessageRequired { },
                        testId: TestIdPrefix + "logsource-scope"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "LogAPI.IdpTokenEndpoint",
                        fieldType: FieldType.Text,
                        label: "IDP Token Endpoint",
                        description: "The URL where the client sends authentication requests to obtain an access token.",
                        attr: new AttributeShowRequiredOnCheckboxesAND("LogAPI.LogApiIsProtected", "LogAPI.UseLogApiUrl"),
                        msgs: new MessageRequired { },
                        testId: TestIdPrefix + "logsource-idptokenendpoint"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "UseConfigurationDatabase",
                        fieldType: FieldType.Checkbox,
                        label: "Use Direct Database",
                        description: "When checked, log events are written directly to the Log Database without going through the Log API. Cannot be used together with Log API.",
                        attr: new AttributeHideOnCheckbox("LogAPI.UseLogApiUrl"),
                        msgs: new MessageRequired(),
                        testId: TestIdPrefix + "logsource-useconfigurationdatabase"
                    ),
                    new SchemaInputAttrMsgsWithTestId(
                        property: "ConfigurationDatabaseConnectionString",
                        fieldType: FieldType.password,
                        label: "Config DB Connection String",
                        description: "Enter the connection string for the Gallerel Configuration database.\nExample: Data Source=%DBSERVERNAME%\\[INSTANCENAME]%;Initial Catalog=%Gallerel_PROD_Config%;Integrated Security=True;Encrypt=True;TrustServerCertificate=True",
                        attr: new AttributeShowRequiredOnCheckbox("UseConfigurationDatabase", false),
                        msgs: new MessageRequired { Required = "Connection string is required when using Configuration DB" },
                        testId: TestIdPrefix + "logsource-configurationdatabaseconnectionstring"
                    )
                }
            );

            // The tab content is just the two accordions, event mapping before log destination.
            return new List<ISchema>
            {
                // Event Mapping
                containerAccordionEventMapping,

                // Log Destination - configuration for LogAPI or Direct SQL
                containerAccordionLogDestination
            };
        }

        /// <summary>
        /// Values container for AutoField UI components
        /// </summary>
        private class StaticValues : IValues
        {       
            /// <summary>
            /// Created empty in the constructor with no entries added, so it serializes as an empty
            /// JSON object.
            /// </summary>
            public Dictionary<string, string> CultureInfoList { get; }
            /// <summary>
            /// Read by the Log Level select in GetGeneralFileds through
            /// $AutoField.values.LogLevels.
            /// </summary>
            public Dictionary<string, string> LogLevels { get; }
            /// <summary>
            /// Read by the default encryption algorithm select in GetSectetManagementFields.
            /// </summary>
            public Dictionary<string, string> EncryptionAlgorithmList { get; }
            /// <summary>
            /// Read by the certificate store select. Unlike the get-only lists it has a setter, but
            /// Newtonsoft writes it the same way either way.
            /// </summary>
            public Dictionary<string, string> CertificateStoreList { get; set; }
            public Dictionary<string, string> CertificateStoreLocationList { get; set; }
            /// <summary>
            /// Int keys become JSON strings, so the option expression in
            /// GetWindowsCertificateStoreFields multiplies each key by 1 to get the number back.
            /// </summary>
            public Dictionary<int, string> CertificateKeySizeList { get; set; }



            /// <summary>
            /// Keys 0 to 3 serialize as "0" to "3"; the select conditions on the count and quota
            /// fields compare against "1", "2" and "3".
            /// </summary>
            public Dictionary<int, string> EvaluationType { get; }
            /// <summary>
            /// Filled from CipherSpecEnum names and read by the SSL CipherSpec select in the queue
            /// manager connection tab.
            /// </summary>
            public Dictionary<string, string> SSLCipherSpecs { get; }
            /// <summary>
            /// A public field rather than a property; default Newtonsoft settings still serialize
            /// it into the values object. The constructor adds three entries to it.
            /// </summary>
            public Dictionary<string, string> AiProviders = new Dictionary<string, string>();

            /// <summary>
            /// The constructor creates each dictionary with fixed entries or enum names and reads
            /// no configuration, so every GetSchema call sends the same option lists.
            /// </summary>
            public StaticValues()
            {
                CultureInfoList = new Dictionary<string, string>();

                // Initialize LogLevels with available log levels
                LogLevels = new Dictionary<string, string>();
                // Enum.GetValues yields each Serilog level, and ToString gives its name, so key
                // and label are both names such as "Debug" or "Error", and the saved setting is
                // that name.
                foreach (var level in Enum.GetValues(typeof(Serilog.Events.LogEventLevel)))
                {
                    LogLevels.Add(level.ToString(), level.ToString());
                }


                // Keys are short identifiers and values are display labels; the three keys are
                // distinct, so none of these Add calls throws.
                AiProviders.Add("Azure", "Azure OpenAI");
                AiProviders.Add("OpenAI", "OpenAI.com");
                AiProviders.Add("Ollama", "Ollama (Local)");

                // Encryption algorithms - using descriptive names that don't expose internal implementation
                EncryptionAlgorithmList = new Dictionary<string, string>
                {
                    { "AES256-RSA-OAEP", "AES256-RSA-OAEP" }
                };

                // Certificate store locations (OS-specific names)
                CertificateStoreList = new Dictionary<string, string>
                {
                    { "WindowsCertificateStore", "Windows Certificate Store" },
                };

                // Keys are the store location names and values are the same words with a space,
                // for display.
                CertificateStoreLocationList = new Dictionary<string, string>
                {
                    { "CurrentUser", "Current User" },
                    { "LocalMachine", "Local Machine" }
                };

                // RSA key sizes for certificate-based encryption providers
                CertificateKeySizeList = new Dictionary<int, string>
                {
                    { 2048, "2048 - Minimum recommended" },
                    { 3072, "3072 - Good balance of security/performance" },
                    { 4096, "4096 - High security" },
                    { 7680, "7680 - Very high security (uncommon)" },
                    { 8192, "8192 - Maximum practical size" },
                    { 15360, "15360 - Extremely rare, mostly theoretical" }
                };

                // Key 3 stands for both conditions, which is why the limit fields list "3" in both
                // the count and the quota show conditions.
                EvaluationType = new Dictionary<int, string>
                {
                    { 0 , "None" },
                    { 1, "Fixed" },
                    { 2, "Percent" },
                    { 3, "Which comes first (both)" }
                };

                // Initialize SSL CipherSpecs from the CipherSpecEnum
                SSLCipherSpecs = new Dictionary<string, string>();
                // Enum.GetNames returns each name once even when two names share a value, so Add
                // never meets a duplicate key here; key and label are the same name.
                foreach (var cipherSpec in Enum.GetNames(typeof(CipherSpecEnum)))
                {
                    SSLCipherSpecs.Add(cipherSpec, cipherSpec);
                }
            }
        }
    }
}
