/*
 * Builds the JSON form description that the remote configuration UI renders for this agent's
 * settings. GetSchema puts three top-level tabs into an AutoFieldsContainer: monitored
 * subscriptions, global settings and AI diagnostics. The private builders return nested containers
 * (tabs, accordions and repeats), and each field at the bottom is bound to a dotted settings path.
 * The finished tree is serialized with Newtonsoft.Json. The builders share no state apart from
 * TestIdPrefix, and every call builds new objects, so they can run in any order.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Types;
namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Prefix joined onto each test id below. For example, "tabs-root" becomes
    /// "Gallerel.Agent.Azure-tabs-root", which keeps these ids apart from those of other agents
    /// that share the same UI library.
    /// </summary>
    private const string TestIdPrefix = "Gallerel.Agent.Azure-";

    /// <summary>
    /// Rebuilds the whole schema tree on every call and returns it as a JSON string, with no
    /// caching.
    /// </summary>
    public string GetSchema()
    {
        // The container starts with a new StaticValues and an empty schema list. The only item
        // added to that list is the root tab container.
        var autoFieldsContainer = new AutoFieldsContainer
        {
            values = new StaticValues(),
            schema = new List<ISchema>()
        };

        // Tabs appear in the order of the AddSchemaInContainer calls. Each call takes a tab key, a
        // label that may hold HTML icon markup, and the list of schemas shown inside that tab.
        var containerTabs = new SchemaContainersWithTestId(ContainerType.Tabs, $"{TestIdPrefix}tabs-root");
        containerTabs.AddSchemaInContainer("tabMonitoring", $"<i class=\"far fa-eye\"></i> Monitoring", SettingsMonitoringSubscriptionsUI());
        containerTabs.AddSchemaInContainer("tabSettings", $"<i class=\"far fa-gear\"></i> Settings", GetGlobalSettings());
        // The label and content of the AI diagnostics tab both come from
        // AiDiagnosticsSchemaBuilder, so that tab is changed there rather than in this file.
        containerTabs.AddSchemaInContainer("tabAIDiagnostics", AiDiagnosticsSchemaBuilder.GetTabLabel(), AiDiagnosticsSchemaBuilder.GetSchema());
        autoFieldsContainer.schema.Add(containerTabs);

        // The tree is serialized with JsonConvert's default settings, so the JSON property names
        // match the C# member names as declared, such as values and schema.
        string autoFields = Newtonsoft.Json.JsonConvert.SerializeObject(autoFieldsContainer);

        return autoFields;
    }

    /// <summary>
    /// Wraps the Basic and Secret Management sub-tabs in a one-element list, because
    /// AddSchemaInContainer takes a list of schemas and not a single container.
    /// </summary>
    List<ISchema> GetGlobalSettings()
    {
        var containerTabsInTab = new SchemaContainersWithTestId(ContainerType.Tabs, $"{TestIdPrefix}settings-tabs");

        containerTabsInTab.AddSchemaInContainer("tabBasic", $"<i class=\"far fa-cog\"></i> Basic", GetGeneralFileds());
        containerTabsInTab.AddSchemaInContainer("tabSecretManagement", $"<i class=\"far fa-shield-alt\"></i> Secret Management", GetSectetManagementFields());
        
        List<ISchema> schemas = [
            containerTabsInTab
            ];

        return schemas;
    }

    /// <summary>
    /// Returns two required selects followed by a nested tab container that holds the Windows
    /// certificate store fields. The list order puts the two selects above those tabs.
    /// </summary>
    public List<ISchema> GetSectetManagementFields()
    {
        // The options string uses AngularJS select comprehension syntax, "select as label for
        // (key,value) in object". The dictionary key is stored in the setting and the dictionary
        // value is shown as the option text.
        var schemaDefaultAlgorithmId = new SchemaSelectAttrMsgs("SecretManagement.DefaultAlgorithmId", "Encryption Algorithm", "Select the encryption algorithm used to protect secrets. This defines how the data is encrypted (symmetric) and how the encryption key is secured (asymmetric).", "key as value for (key,value) in $AutoField.values.EncryptionAlgorithmList",
            new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
                Required = "Please select a default encryption algorithm"
            }
            );

        // Uses the same comprehension pattern as the algorithm select, reading
        // CertificateStoreList under $AutoField.values. The chosen key is stored under
        // SecretManagement.DefaultCertificateStoreId.
        var schemaDefaultCertificateStoreId = new SchemaSelectAttrMsgs("SecretManagement.DefaultCertificateStoreId", "Certificate Store Location", "Choose where the app should store or look for certificates. On Windows, the certificate is saved under the Personal store of the service account running the app.", "key as value for (key,value) in $AutoField.values.CertificateStoreList",
            new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
                Required = "Please select a default certificate store"
            }
            );

        // Only one sub-tab is added to this container. Further certificate providers would become
        // more AddSchemaInContainer calls on it.
        var container = new SchemaContainersWithTestId(ContainerType.Tabs, $"{TestIdPrefix}tabs-secretmanagement");

        container.AddSchemaInContainer("tabWindowsCertificateStore", $"<i class=\"fab fa-fw fa-windows\"></i> Windows Certificate Store", GetWindowsCertificateStoreFields());

        List<ISchema> schemas = [

            schemaDefaultAlgorithmId,
            schemaDefaultCertificateStoreId,

            container
        ];

        return schemas;
    }

    /// <summary>
    /// Every path below sits under SecretManagement.CertificateProvider.WindowsCertificateStore,
    /// except the checkbox at SecretManagement.AutoGenerateCertificate. The other fields reference
    /// that checkbox path through AttributeShowRequiredOnCheckbox.
    /// </summary>
    private List<ISchema> GetWindowsCertificateStoreFields()
    {
        // This checkbox drives the conditional attributes of the four fields that follow, which
        // all point at its path.
        var schemaAutoGenerateCertificate = new SchemaCheckboxOverrideWithTestId("SecretManagement.AutoGenerateCertificate", "Automatically Manage Certificate", "When enabled, the app will generate and manage the certificate lifecycle automatically. No manual certificate creation or import is needed.",
            $"{TestIdPrefix}checkbox-windowscertificatestore-autogeneratecertificate");

        // Passes true for the checkbox state, while key size, validity and threshold pass false
        // for the same path, so the subject's show and required behaviour is keyed to the opposite
        // checkbox state from the other three. The CN= rule appears only in the help text, and no
        // pattern check is attached here.
        var schemaSubjectName = new SchemaInputAttrMsgsWithTestId("SecretManagement.CertificateProvider.WindowsCertificateStore.Subject", FieldType.text, "Subject Name (CN)", "The subject name for the generated certificate. It should be unique to avoid conflicts. Must start with CN=",
            new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", true),
            new MessageRequired()
            {
                Required = "Certificate subject is required"
            },
            $"{TestIdPrefix}input-windowscertificatestore-subject"
            );

        // In "(key*1)", multiplying by one makes JavaScript coerce the key to a number before it
        // is stored. A string key "4096" would be saved as the number 4096, which matches a
        // numeric KeySize setting.
        var schemaKeySize = new SchemaSelectAttrMsgs("SecretManagement.CertificateProvider.WindowsCertificateStore.KeySize", "Key Size", "Select the size of the key used in certificate generation. Larger keys offer more security but may affect performance.", "(key*1) as value for (key,value) in $AutoField.values.CertificateKeySizeList",
            new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
            new MessageRequired()
            {
                Required = "Please select the certificate key size"
            }
            );

        // Uses FieldType.number so the browser input yields a number. Its MessageRequired has no
        // text set, unlike the subject and key size fields, so any message comes from the
        // library's defaults.
        var schemaValidityDays = new SchemaInputAttrMsgsWithTestId("SecretManagement.CertificateProvider.WindowsCertificateStore.CertificateValidityDays", FieldType.number, "Validity (Days)", "Number of days the generated certificate will be valid before expiration.",
             new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
            new MessageRequired(),
            $"{TestIdPrefix}input-windowscertificatestore-certificatevaliditydays"
            );


        // Same shape as the validity field. Both day counts are tied to the false state of the
        // auto-generate checkbox.
        var schemaThresholdDays = new SchemaInputAttrMsgsWithTestId("SecretManagement.CertificateProvider.WindowsCertificateStore.ExpirationThresholdDays", FieldType.number, "Expiration Warning Threshold (Days)", "When the certificate is this many days from expiration, the app will consider it \"about to expire\" and may trigger automatic renewal (if enabled).",
            new AttributeShowRequiredOnCheckbox("SecretManagement.AutoGenerateCertificate", false),
            new MessageRequired(),
            $"{TestIdPrefix}input-windowscertificatestore-expirationthresholddays"
            );

        // The returned order is the order in which the fields render, with the checkbox first so
        // it sits above the fields it controls.
        return
            [
            schemaAutoGenerateCertificate,
            schemaSubjectName,
            schemaKeySize,
            schemaValidityDays,
            schemaThresholdDays
            ];
    }

    /// <summary>
    /// Paths here are absolute from the configuration root: Settings.Monitoring, the top-level
    /// Environment and AllowedHosts keys, and the Serilog override for the Gallerel category.
    /// </summary>
    static List<ISchema> GetGeneralFileds()
    {
        // The interval range is 60 to int.MaxValue seconds. A value of 30 fails the Min rule, and
        // the Max bound only stops values that would overflow an int.
        List<ISchema> schemas = [
            new SchemaInputAttrMsgs("Settings.Monitoring.IntervalInSeconds", FieldType.number, "Global polling interval", "Set the polling interval in seconds", new AttributeRequiredMaxMin()
            {
                Required = true,
                Max = int.MaxValue,   // 2147483647 seconds = 24821 days (68 years)
                Min = 60 // seconds
            },
            new MessageRequired()
            {
                Required = "Polling interval is mandatory"
            }
            ),
            new SchemaInputAttrMsgs("Settings.Monitoring.Proxy", FieldType.text, "Outbound proxy", "Optional. Send every call to Azure through this proxy, as an http(s) URL such as http://proxy.corp.example.com:3128. Leave empty to send the calls direct (or to follow the HTTPS_PROXY / NO_PROXY environment variables on the server). Takes effect on save for every new request; no restart needed.", new AttributeRequired()
            {
                Required = false
            },
            new MessageRequired()
            {
                Required = "N/A"
            }
            ),
            new SchemaInputAttrMsgsWithTestId("Environment", FieldType.text, "Environment", "Environment", new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
            },
            $"{TestIdPrefix}settings-environment"
            ),
            new SchemaInputAttrMsgsWithTestId("AllowedHosts", FieldType.text, "Allowed Hosts", "Specifies which host headers are accepted by the application. Use '*' to allow all hosts, or provide a semicolon-separated list of allowed hostnames (e.g., 'example.com;*.example.com'). This is a security feature to prevent host header attacks.", new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
            },
            $"{TestIdPrefix}settings-allowedhosts"
            ),
            new Gallerel.Libraries.Agent.AutoFields.Schemas.SchemaSelect("Serilog.LogLevel.MinimumLevel.Override.Gallerel", "Log Level", "Log Level used for diagnostics logs", "key as value for (key,value) in $AutoField.values.LogLevels")
            ];

        return schemas;
    }

    /// <summary>
    /// Builds a repeat over Settings.Monitoring.Subscriptions. Each item renders as one accordion
    /// panel that holds a tab strip, with one tab per Azure resource type. Tab order follows the
    /// calls below.
    /// </summary>
    private static List<ISchema> SettingsMonitoringSubscriptionsUI()
    {

       // The accordion is the per-item template of the repeat further down, so each subscription
       // in the list gets its own panel.
       var container = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}subscriptions-accordion");

       // Fields inside these tabs use paths relative to the current subscription item, such as
       // "Enabled" and "ResourceGroups", not full paths from the root.
       var containerTabsInTab = new SchemaContainersWithTestId(ContainerType.Tabs, $"{TestIdPrefix}subscription-tabs");

        containerTabsInTab.AddSchemaInContainer("tabSubscription",
            $"<i class=\"far fa-fw fa-credit-card\"></i> Subscription",
            SettingsSubscriptionBasicUI());

        containerTabsInTab.AddSchemaInContainer("tabResourceGroups",
            $"<i class=\"far fa-fw fa-object-group\"></i> Resource Groups",
            SettingsResourceGroupsUI());

        containerTabsInTab.AddSchemaInContainer("tabApiManagement",
            $"<i class=\"far fa-fw fa-cloud-upload\"></i> API Management Services",
            SettingsApiManagementConfigurationUI());

        containerTabsInTab.AddSchemaInContainer("tabApplicationInsights",
            $"<i class=\"far fa-fw fa-lightbulb-on\"></i> Application Insights",
            SettingsApplicationInsightsUI());

        containerTabsInTab.AddSchemaInContainer("tabAppRegistrations",
            $"<i class=\"far fa-fw fa-browser\"></i> App Registrations",
            SettingsAppRegistrationsUI());

        containerTabsInTab.AddSchemaInContainer("tabCertificates",
            $"<i class=\"far fa-fw fa-file-certificate\"></i> Certificates",
            SettingsCertificatesUI());

        containerTabsInTab.AddSchemaInContainer("tabContainerApps",
            $"<i class=\"far fa-fw fa-container-storage\"></i> Container Apps",
            SettingsContainerAppsConfigurationUI());

        containerTabsInTab.AddSchemaInContainer("tabCosmosDB",
            $"<i class=\"fas fa-globe\"></i> Cosmos DB",
            SettingsCosmosDBConfigurationUI());

        containerTabsInTab.AddSchemaInContainer("tabDataFactories",
            $"<i class=\"far fa-fw fa-industry-alt\"></i> Data Factories",
            SettingsDataFactoryConfigurationUI());

        containerTabsInTab.AddSchemaInContainer("tabEventGridTopics",
            $"<i class=\"far fa-fw fa-border-left\"></i> Event Grid Topics",
            SettingsEventGridTopicsUI());

        containerTabsInTab.AddSchemaInContainer("tabEventHubs",
            $"<i class=\"far fa-fw fa-border-outer\"></i> Event Hubs",
            SettingsEventHubsUI());

        containerTabsInTab.AddSchemaInContainer("tabFunctions",
            $"<i class=\"far fa-fw fa-function\"></i> Functions",
            SettingsFunctionsUI());

        containerTabsInTab.AddSchemaInContainer("tabKeyVaults",
            $"<i class=\"far fa-fw fa-vault\"></i> Key Vaults",
            SettingsKeyVaultsUI());

        containerTabsInTab.AddSchemaInContainer("tabStorageAccounts",
            $"<i class=\"far fa-fw fa-boxes\"></i> Storage Accounts",
             SettingsStorageConfigurationUI());

        containerTabsInTab.AddSchemaInContainer("tabWebJobsContinuous",
            $"<i class=\"far fa-fw fa-rotate\"></i> Web Jobs - Continuous",
            SettingsWebJobsContinuousUI());

        containerTabsInTab.AddSchemaInContainer("tabWebJobsTriggered",
            $"<i class=\"far fa-fw fa-bolt\"></i> Web Jobs - Triggered",
            SettingsWebJobsTriggeredUI());

        // The header is AngularJS markup. $index is the repeat position of the current
        // subscription, ng-show shows the ban icon only while Enabled is falsy, and the {{...}}
        // expression inserts DisplayName. With index 0 and the name "Prod", the header text ends
        // "Subscription: Prod".
        container.AddSchemaInContainer("accordion-subscription",
            "<span><i class=\"far fa-fw fa-cloud\" title=\"Subscription\"></i></span> <span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Subscription: {{$AutoField.this.Settings.Monitoring.Subscriptions[$index].DisplayName}}",
            [
                containerTabsInTab
            ]);

        // The SubscriptionSettings passed to the repeat has twelve nested configuration properties
        // set to new objects. Storage, Cosmos DB and ResourceGroups have tabs above but are not
        // set in this initializer.
        List<ISchema> schemas = [
            new SchemaRepeatWithTestId(
                "Settings.Monitoring.Subscriptions",
                "Azure Subscriptions",
                "List of Azure subscriptions to monitor",
                [
                    container
                ],
                new Gallerel.Agent.Azure.Settings.SubscriptionSettings()
                {
                    APIManagements = new Gallerel.Agent.Azure.Settings.ApiManagement.APIManagementServiceConfiguration(),
                    ApplicationInsightsConfiguration = new Gallerel.Agent.Azure.Settings.ApplicationInsightsConfiguration(),
                    AppRegistration = new Gallerel.Agent.Azure.Settings.AppRegistration.AppRegistrationConfiguration(),
                    Certificates = new Gallerel.Agent.Azure.Settings.Certificates.CertificateConfiguration(),
                    ContainerApps = new Gallerel.Agent.Azure.Settings.ContainerApp.ContainerAppConfiguration(),
                    DataFactories = new Gallerel.Agent.Azure.Settings.DataFactory.DataFactoryConfiguration(),
                    EventGridTopics = new Gallerel.Agent.Azure.Settings.EventGrid.EventGridTopicConfiguration(),
                    EventHub = new Gallerel.Agent.Azure.Settings.EventHub.EventHubConfiguration(),
                    Functions = new Gallerel.Agent.Azure.Settings.Functions.FunctionConfiguration(),
                    KeyVault = new Gallerel.Agent.Azure.Settings.KeyVault.KeyVaultConfiguration(),
                    WebJobsContinuous = new Gallerel.Agent.Azure.Settings.AppServices.WebJobsContinuousSettings(),
                    WebJobsTriggered = new Gallerel.Agent.Azure.Settings.AppServices.WebJobsTriggeredSettings()
                },
                $"{TestIdPrefix}repeat-subscriptions")
        ];

        return schemas;
    }

    /// <summary>
    /// Field paths are relative to one subscription item. DisplayName is also read by the accordion
    /// header above, so renaming this path requires the same change in that header expression.
    /// </summary>
    private static List<ISchema> SettingsSubscriptionBasicUI()
    {
        List<ISchema> schemas = [

            new SchemaCheckboxOverrideWithTestId("Enabled", "Enable Subscription", "When checked, resources will be monitored for this subscription",
                $"{TestIdPrefix}subscription-enabled"),

            new SchemaInputAttrMsgsWithTestId("DisplayName", FieldType.text, "Display Name", "The name for this subscription configuration (forward slash '/' is not allowed). This name also acts as the prefix (root path) in generated 'Application Name' for resources", new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
                Required = "Display name is required"
            },
            $"{TestIdPrefix}subscription-name"
            ),

            new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this subscription configuration", new AttributeRequired()
            {
                Required = false
            },
            new MessageRequired()
            {
            },
            $"{TestIdPrefix}subscription-description"
            ),

            new SchemaInputAttrMsgsWithTestId("TenantId", FieldType.text, "Tenant Id", "TenantId for the Azure AD (GUID)", new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
                Required = "TenantId is Required"
            },
            $"{TestIdPrefix}subscription-tenantid"
            ),

            new SchemaInputAttrMsgsWithTestId("SubscriptionId", FieldType.text, "Subscription Id", "The SubscriptionId for the Azure subscription to monitor (GUID)", new AttributeRequired()
            {
                Required = true
            },
             new MessageRequired()
             {
                 Required = "SubscriptionId is Required"
             },
            $"{TestIdPrefix}subscription-subscriptionid"
            ),

            new SchemaInputAttrMsgsWithTestId("ClientId", FieldType.text, "Application Id / Client Id", "The application registration account id with contributor rights in Azure AD (GUID)", new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
                Required = "ClientId is Required"
            },
            $"{TestIdPrefix}subscription-clientid"
            ),

            new SchemaInputAttrMsgsWithTestId("ClientSecret", FieldType.password, "Client Secret", "Client Secret is the password to verify against the Azure AD", new AttributeRequired()
            {
                Required = true
            },
            new MessageRequired()
            {
                Required = "Client Secret is Required"
            },
            $"{TestIdPrefix}subscription-clientsecret"
            )
        ];

        return schemas;
    }

    /// <summary>
    /// Builds a repeat nested inside each subscription, so ResourceGroups resolves against the
    /// current subscription item.
    /// </summary>
    private static List<ISchema> SettingsResourceGroupsUI()
    {
        var container = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}resourcegroup-accordion");
        // The header needs two indexes. $parent.$index is the outer subscription position and
        // $index is the resource group position, so the second group of the first subscription
        // reads Subscriptions[0].ResourceGroups[1].Name.
        container.AddSchemaInContainer("accordion-resourcegroup",
                "<span><i class=\"far fa-fw fa-layer-group\" title=\"Resource Group\"></i></span> Resource Group: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ResourceGroups[$index].Name}}",
                [
                    new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, Monitor Azure resources for this Resource Group",
                        $"{TestIdPrefix}resourcegroup-enabled"),
                    new SchemaInputAttrMsgsWithTestId("Name", FieldType.text, "Resource Group", "Name of the Resource Group within this Subscription", new AttributeRequired()
                    {
                        Required = true
                    },
                    new MessageRequired()
                    {
                        Required = "Name for Resource Group is Required"
                    },
                    $"{TestIdPrefix}resourcegroup-name"
                    ),
                    new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description", new AttributeRequired()
                    {
                        Required = false
                    },
                    new MessageRequired()
                    {
                    },
                    $"{TestIdPrefix}resourcegroup-description"
                    )
                ]);

        // A new ResourceGroupSettings is passed as the repeat's item object, and the test id marks
        // this list as separate from the subscriptions repeat.
        List<ISchema> schemas = [
                            new SchemaRepeatWithTestId(
                                "ResourceGroups",
                                "Resource groups",
                                "The list of Azure Resource groups to monitor",
                                [container],
                                new Gallerel.Agent.Azure.Settings.ResourceGroupSettings(),
                                $"{TestIdPrefix}repeat-resourcegroups")
        ];

        return schemas;
    }
}
