/*
 * Builds the agent's remote settings form as a single JSON string. GetSchema creates an empty form
 * container, nests tab sets inside it and serializes the result with Json.NET. Each helper returns
 * the list of field schemas for one tab, so the call tree matches the tab tree: Monitoring,
 * Settings with Basic and Secret Management, and AI Diagnostics. No instance state is kept, so
 * every call rebuilds the whole tree, and the only value the methods share is the TestId prefix.
 * Field names are dotted setting paths, and each select names a list under $AutoField.values that
 * supplies its options.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

using Newtonsoft.Json;

namespace Gallerel.Agent.Azure.Services;
public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    // Stable TestId prefix for Gallerel.Agent.Azure.
    private const string TestIdPrefix = "Gallerel.Agent.Azure-";

    /// <summary>
    /// Returns the complete form; all tab contents are built again on every call.
    /// </summary>
    public string GetSchema()
    {
        // The container starts with an empty StaticValues and an empty schema list, and the root
        // tab set is its only schema entry, added just before serialization.
        var container = new AutoFieldsContainer()
        {
            values = new StaticValues(),
            schema = [],
        };

        // First tabs
        var tabs = new SchemaContainersWithTestId(type: ContainerType.tab, testIdPrefix: $"{TestIdPrefix}tabs-root");

        // Second tabs
        var monitoringTabs = new SchemaContainersWithTestId(type: ContainerType.tab, testIdPrefix: $"{TestIdPrefix}monitoring-tabs");
        // Tabs are added in call order, so Subscriptions comes before Tenants. Each label is raw
        // HTML, a Font Awesome icon element followed by the visible text.
        monitoringTabs.AddSchemaInContainer(fieldName: "tabSubscriptions", label: "<i class=\"far fa-fw fa-cloud\"></i> Subscriptions", SettingsMonitoringSubscriptionsUI());
        monitoringTabs.AddSchemaInContainer(fieldName: "tabTenants", label: "<i class=\"far fa-fw fa-house-person-return\"></i> Tenants", SettingsMonitoringTenantsUI());

        // The monitoring tab set is passed as a one-element schema list, so it becomes a second
        // row of tabs nested inside the Monitoring tab rather than a set of fields.
        tabs.AddSchemaInContainer(fieldName: "tabMonitoring", label: "<i class=\"far fa-eye\"></i> Monitoring", schema: [monitoringTabs]);

        // Settings holds another nested tab set built by GetGlobalSettings, which makes it the
        // third tab level below the root.
        tabs.AddSchemaInContainer(fieldName: "tabSettings", label: "<i class=\"far fa-gear\"></i> Settings", GetGlobalSettings());
        // Both the label and the body of this tab come from AiDiagnosticsSchemaBuilder, so its
        // icon and text are not set in this method.
        tabs.AddSchemaInContainer(fieldName: "tabAIDiagnostics", label: AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());

        // Add final tabs together
        container.schema.Add(tabs);

        // Json.NET runs with its default settings here, so null members and property names are
        // written as the schema types define them.
        var aa = JsonConvert.SerializeObject(container);

        return aa;
    }

    /// <summary>
    /// Wraps the Basic and Secret Management tabs in one tab set and returns it as a single-entry
    /// list, because AddSchemaInContainer takes a list of schemas as a tab body.
    /// </summary>
    private List<ISchema> GetGlobalSettings()
    {
        // The TestId prefix resolves to "Gallerel.Agent.Azure-settings-tabs", formed by joining the
        // constant with the suffix.
        var globalTabs = new SchemaContainersWithTestId(type: ContainerType.tab, testIdPrefix: $"{TestIdPrefix}settings-tabs");
        globalTabs.AddSchemaInContainer(fieldName: "tabBasic", label: "<i class=\"far fa-cog\"></i> Basic", GetGeneralFileds());
        globalTabs.AddSchemaInContainer(fieldName: "tabSecretManagement", label: "<i class=\"far fa-shield-alt\"></i> Secret Management", GetSectetManagementFields());

        return [globalTabs];
    }

    /// <summary>
    /// Returns two required selects followed by a tab set with one tab per certificate store. The
    /// selects apply to every store, and each tab holds that store's own settings.
    /// </summary>
    public List<ISchema> GetSectetManagementFields()
    {
        // Keys of EncryptionAlgorithmList become the stored option values. AttributeRequired and
        // MessageRequired together give the validation rule and its error text.
        var _algorithmSelectSchema = new SchemaSelectAttrMsgs
        (
            name: "SecretManagement.DefaultAlgorithmId"
            , label: "Encryption Algorithm"
            , description: "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric)."
            , foreachInValuesAsKeyValue: "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList"
            , new AttributeRequired { Required = true }
            , new MessageRequired { Required = "Please select a default encryption algorithm" }
        );

        // Options come from CertificateStoreList and the key is stored as the value. The chosen
        // store should have settings in its matching tab below.
        var _certStoreSchema = new SchemaSelectAttrMsgs
        (
            name: "SecretManagement.DefaultCertificateStoreId"
            , label: "Certificate Store Location"
            , description: "Choose where the app stores and looks for certificates. Remote-configured agents normally use the API Certificate Store, which keeps the certificate in the Gallerel database and survives a recreated container. On Windows, the Windows Certificate Store saves the certificate under the Personal store of the service account running the app."
            , foreachInValuesAsKeyValue: "key as value for (key,value) in $AutoField.values.CertificateStoreList"
            , new AttributeRequired { Required = true }
            , new MessageRequired { Required = "Please select a default certificate store" }
        );

        // Second tabs
        var secretManagementTabs = new SchemaContainersWithTestId(type: ContainerType.tab, testIdPrefix: $"{TestIdPrefix}tabs-secretmanagement");

        // Store tabs appear in this order: Windows, API, File. The checkbox in the Windows tab
        // also drives the fields in the other two tabs.
        secretManagementTabs.AddSchemaInContainer(fieldName: "tabWindowsCertificateStore", label: "<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

        secretManagementTabs.AddSchemaInContainer(fieldName: "tabApiCertificateStore", label: "<i class=\"far fa-fw fa-cloud\"></i> API Certificate Store", GetApiCertificateStoreFields());

        secretManagementTabs.AddSchemaInContainer(fieldName: "tabFileCertificateStore", label: "<i class=\"far fa-fw fa-folder\"></i> File Certificate Store", GetFileCertificateStoreFields());

        // The two selects come before the tab set, so they render above the store tabs.
        return [_algorithmSelectSchema, _certStoreSchema, secretManagementTabs];
    }

    /// <summary>
    /// The Windows tab is the only one with the AutoGenerateCertificate checkbox. Subject, key
    /// size, validity and threshold fields are shown or required depending on whether that checkbox
    /// is checked.
    /// </summary>
    private List<ISchema> GetWindowsCertificateStoreFields()
    {
        // The field name has no store segment, so this single setting is shared by all three
        // stores. The API and File subject and key size fields refer to it by the same name.
        var autoGenerateCertificateSchema = new SchemaCheckboxOverrideWithTestId(
            name: "SecretManagement.AutoGenerateCertificate",
            label: "Automatically Manage Certificate",
            description: "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
            testId: $"{TestIdPrefix}checkbox-windowscertificatestore-autogeneratecertificate");

        // Tied to the checkbox being checked, which is the opposite of the three fields after it.
        // Its value is stored under the WindowsCertificateStore path, so each store keeps its own
        // subject.
        var subjectSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.WindowsCertificateStore.Subject",
            type: FieldType.text,
            label: "Subject Name (CN)",
            description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: true),
            new MessageRequired { Required = "Certificate subject is required" },
            testId: $"{TestIdPrefix}input-windowscertificatestore-subject");

        // Object keys in the option list are strings, and multiplying by 1 turns each key into a
        // number, so the key size is saved as a numeric value rather than text. This field applies
        // when the checkbox is unchecked.
        var keySizeSchema = new SchemaSelectAttrMsgs("SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize"
        , label: "Key Size"
        , description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance."
        , foreachInValuesAsKeyValue: "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList"
        , new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false), new MessageRequired { Required = "Please select the certificate key size" });

        // MessageRequired is created with no text here, so no custom required message is set.
        // Validity is tied to the unchecked state, the same as key size.
        var certificateValidityDaysSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays",
            type: FieldType.number,
            label: "Validity (Days)",
            description: "Number of days the generated certificate will be valid before expiration.",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false),
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-windowscertificatestore-certificatevaliditydays");

        // Threshold and validity are separate day counts. For example, with 365 days of validity
        // and a threshold of 30, the certificate counts as about to expire once 30 days or fewer
        // remain.
        var expirationThresholdDaysSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays",
            type: FieldType.number,
            label: "Expiration Warning Threshold (Days)",
            description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false),
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-windowscertificatestore-expirationthresholddays");

        return
        [
            autoGenerateCertificateSchema,
            subjectSchema,
            keySizeSchema,
            certificateValidityDaysSchema,
            expirationThresholdDaysSchema
        ];
    }

    /// <summary>
    /// Uses the same five-field layout as the Windows tab, but a required URL takes the place of
    /// the checkbox. The remaining four fields still depend on the shared AutoGenerateCertificate
    /// checkbox from the Windows tab.
    /// </summary>
    private List<ISchema> GetApiCertificateStoreFields()
    {
        // This is the only store field that is always required, because it does not depend on the
        // checkbox.
        var urlSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.ApiCertificateStore.Url",
            type: FieldType.text,
            label: "Web API URL",
            description: "Absolute http/https base address of the Gallerel Web API that stores the certificate.",
            new AttributeRequired { Required = true },
            new MessageRequired { Required = "The Gallerel Web API URL is required" },
            testId: $"{TestIdPrefix}input-apicertificatestore-url");

        // The checked and unchecked rules below match the Windows tab exactly. Only the
        // ApiCertificateStore path segment and the TestIds are different.
        var subjectSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.ApiCertificateStore.Subject",
            type: FieldType.text,
            label: "Subject Name (CN)",
            description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: true),
            new MessageRequired { Required = "Certificate subject is required" },
            testId: $"{TestIdPrefix}input-apicertificatestore-subject");

        // The (key*1) conversion works the same way as in the Windows tab, so the key size is
        // stored as a number.
        var keySizeSchema = new SchemaSelectAttrMsgs("SecretManagement.CertificateProvider.ApiCertificateStore.KeySize"
        , label: "Key Size"
        , description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance."
        , foreachInValuesAsKeyValue: "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList"
        , new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false), new MessageRequired { Required = "Please select the certificate key size" });

        var certificateValidityDaysSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.ApiCertificateStore.CertificateValidityDays",
            type: FieldType.number,
            label: "Validity (Days)",
            description: "Number of days the generated certificate will be valid before expiration.",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false),
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-apicertificatestore-certificatevaliditydays");

        var expirationThresholdDaysSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.ApiCertificateStore.ExpirationThresholdDays",
            type: FieldType.number,
            label: "Expiration Warning Threshold (Days)",
            description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false),
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-apicertificatestore-expirationthresholddays");

        return
        [
            urlSchema,
            subjectSchema,
            keySizeSchema,
            certificateValidityDaysSchema,
            expirationThresholdDaysSchema
        ];
    }

    /// <summary>
    /// Uses the same layout as the API tab, except the first field is an optional directory path
    /// instead of a required URL.
    /// </summary>
    private List<ISchema> GetFileCertificateStoreFields()
    {
        // Required is false and MessageRequired has no text, so an empty directory path passes
        // validation.
        var directoryPathSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.FileCertificateStore.DirectoryPath",
            type: FieldType.text,
            label: "Directory Path",
            description: "Directory holding the certificate files (one Subject-Thumbprint.pfx per certificate). A relative path resolves inside the installation directory; in containers point this at a persisted volume or the certificate is lost when the container is recreated.",
            new AttributeRequired { Required = false },
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-filecertificatestore-directorypath");

        // Stored under the FileCertificateStore path and tied to the shared checkbox being
        // checked, as in the other two stores.
        var subjectSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.FileCertificateStore.Subject",
            type: FieldType.text,
            label: "Subject Name (CN)",
            description: "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: true),
            new MessageRequired { Required = "Certificate subject is required" },
            testId: $"{TestIdPrefix}input-filecertificatestore-subject");

        var keySizeSchema = new SchemaSelectAttrMsgs("SecretManagement.CertificateProvider.FileCertificateStore.KeySize"
        , label: "Key Size"
        , description: "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance."
        , foreachInValuesAsKeyValue: "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList"
        , new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false), new MessageRequired { Required = "Please select the certificate key size" });

        var certificateValidityDaysSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.FileCertificateStore.CertificateValidityDays",
            type: FieldType.number,
            label: "Validity (Days)",
            description: "Number of days the generated certificate will be valid before expiration.",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false),
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-filecertificatestore-certificatevaliditydays");

        var expirationThresholdDaysSchema = new SchemaInputAttrMsgsWithTestId(
            name: "SecretManagement.CertificateProvider.FileCertificateStore.ExpirationThresholdDays",
            type: FieldType.number,
            label: "Expiration Warning Threshold (Days)",
            description: "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
            new AttributeShowRequiredOnCheckbox(checkboxFieldName: "SecretManagement.AutoGenerateCertificate", @checked: false),
            new MessageRequired(),
            testId: $"{TestIdPrefix}input-filecertificatestore-expirationthresholddays");

        return
        [
            directoryPathSchema,
            subjectSchema,
            keySizeSchema,
            certificateValidityDaysSchema,
            expirationThresholdDaysSchema
        ];
    }

    /// <summary>
    /// Fields for the Basic tab. The method is static and reads only the TestId prefix. Polling
    /// interval, Environment and AllowedHosts are required. Proxy is optional, so its "N/A" message
    /// is never needed. The log level select has no validation attribute at all, and its options
    /// come from the keys of LogLevels. The polling interval accepts any value from 60 up to
    /// Int32.MaxValue, so 60 passes and 59 is rejected. The log level name is the Serilog
    /// minimum-level override path for the Gallerel source, which means the chosen key is written
    /// straight into that setting.
    /// </summary>
    private static List<ISchema> GetGeneralFileds()
    {
        return
        [
            new SchemaInputAttrMsgs(
                name: "Settings.Monitoring.IntervalInSeconds",
                type: FieldType.number,
                label: "Global polling interval",
                description: "Set the polling interval in seconds",
                new AttributeRequiredMaxMin
                {
                    Required = true,
                    Max = Int32.MaxValue,
                    // 60s (one minute) floor on the global polling interval.
                    Min = 60
                },
                new MessageRequired {Required = "Polling interval is mandatory" }),
            new SchemaInputAttrMsgs(
                name: "Settings.Monitoring.Proxy",
                type: FieldType.text,
                label: "Outbound proxy",
                description: "Optional. Send every call to Azure through this proxy, as an http(s) URL such as http://proxy.corp.example.com:3128. Leave empty to send the calls direct (or to follow the HTTPS_PROXY / NO_PROXY environment variables on the server). Takes effect on save for every new request; no restart needed.",
                new AttributeRequired { Required = false },
                new MessageRequired { Required = "N/A" }),
            new SchemaInputAttrMsgsWithTestId(
                name: "Environment",
                type: FieldType.text,
                label: "Environment",
                description: "Environment",
                new AttributeRequired { Required = true },
                new MessageRequired { },
                testId: $"{TestIdPrefix}settings-environment"),
            new SchemaInputAttrMsgsWithTestId(
                name: "AllowedHosts",
                type: FieldType.text,
                label: "Allowed Hosts",
                description: "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                testId: $"{TestIdPrefix}settings-allowedhosts"),
            new SchemaSelect(
                name: "Serilog.LogLevel.MinimumLevel.Override.Gallerel",
                label: "Log Level",
                description: "Log Level used for diagnostics logs",
                foreachInValuesAsKeyValue: "key as value for (key,value) in $AutoField.values.LogLevels"),
                ];
    }
}
