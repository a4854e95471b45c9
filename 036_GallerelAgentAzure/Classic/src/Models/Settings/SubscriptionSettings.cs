using Gallerel.Agent.Azure.Base.Models.Settings;
using Gallerel.Agent.Azure.Models.Functions;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Settings
{
    /// <summary>
    /// One monitored Azure subscription: its sign-in (a service principal of the tenant), the
    /// management API and sign-in addresses, its resource groups and what is monitored in it.
    /// </summary>
    public class SubscriptionSettings
    {
        public bool Enabled { get; set; } = true;
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string SubscriptionId { get; set; }
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// The subscription's id in the configuration database, when it is kept there.
        /// </summary>
        public string DatabaseSubscriptionId { get; set; }

        /// <summary>
        /// The Azure management API; public Azure unless set.
        /// </summary>
        public string ManagementEndpoint { get; set; } = "https://management.azure.com/";

        /// <summary>
        /// The sign-in the client-credentials token is taken from; public Azure unless set.
        /// </summary>
        public string AuthorityHost { get; set; } = "https://login.microsoftonline.com/";

        /// <summary>
        /// The Application Insights query API the function histories and Kusto queries go to.
        /// </summary>
        public string ApplicationInsightsEndpoint { get; set; } = "https://api.applicationinsights.io/";

        public List<ResourceGroupSettings> ResourceGroups { get; set; } = new List<ResourceGroupSettings>();
        public List<StorageAccountConfiguration> Storages { get; set; } = new List<StorageAccountConfiguration>();
        public APIManagementServiceConfiguration APIManagements { get; set; }
        public ApplicationInsightsConfiguration ApplicationInsightsConfiguration { get; set; }
        public AppRegistrationConfiguration AppRegistration { get; set; }
        public CertificateConfiguration Certificates { get; set; }
        public ContainerAppConfiguration ContainerApps { get; set; }
        public DataFactoryConfiguration DataFactories { get; set; }
        public EventGridTopicConfiguration EventGridTopics { get; set; }
        public EventHubConfiguration EventHub { get; set; }
        public FunctionConfiguration Functions { get; set; }
        public KeyVaultConfiguration KeyVault { get; set; }
        public WebJobTriggeredSettings WebJobsTriggered { get; set; }
        public WebJobsContinuouSettings WebJobsContinuous { get; set; }

        /// <summary>
        /// The connection to the management API and sign-in the subscription names; made on first
        /// use for a subscription read from the settings file.
        /// </summary>
        [JsonIgnore]
        public IAzureApiConnection AzureAPIConnection
        {
            get => _azureApiConnection ?? (_azureApiConnection = new AzureApiConnection(TenantId, ClientId, ClientSecret) { ManagementEndpoint = ManagementEndpoint, AuthorityHost = AuthorityHost, ApplicationInsightsEndpoint = ApplicationInsightsEndpoint });
            set => _azureApiConnection = value;
        }

        private IAzureApiConnection _azureApiConnection;

        /// <summary>
        /// The subscription's name and state as Azure reports them.
        /// </summary>
        [JsonIgnore]
        public string SubscriptionName { get; set; }

        [JsonIgnore]
        public string State { get; set; }

        /// <summary>
        /// Why the subscription's details could not be read in the last run.
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; set; }

        [JsonIgnore]
        public List<WebJob> InternalWebJobs { get; set; } = new List<WebJob>();

        [JsonIgnore]
        public bool InternalWebJobsHasErrors { get; set; }

        /// <summary>
        /// Adds the configuration sections a settings file leaves out, each with its defaults.
        /// </summary>
        internal void AddMissingSections()
        {
            ResourceGroups = ResourceGroups ?? new List<ResourceGroupSettings>();
            Storages = Storages ?? new List<StorageAccountConfiguration>();
            APIManagements = APIManagements ?? new APIManagementServiceConfiguration();
            ApplicationInsightsConfiguration = ApplicationInsightsConfiguration ?? new ApplicationInsightsConfiguration();
            AppRegistration = AppRegistration ?? new AppRegistrationConfiguration();
            AppRegistration.CertificateThresholds = AppRegistration.CertificateThresholds ?? new CertificateThreshold { Enabled = true, WarningLimit = 14, ErrorLimit = 7 };
            Certificates = Certificates ?? new CertificateConfiguration();
            ContainerApps = ContainerApps ?? new ContainerAppConfiguration();
            DataFactories = DataFactories ?? new DataFactoryConfiguration();
            EventGridTopics = EventGridTopics ?? new EventGridTopicConfiguration();
            EventHub = EventHub ?? new EventHubConfiguration();
            Functions = Functions ?? new FunctionConfiguration();
            KeyVault = KeyVault ?? new KeyVaultConfiguration();
            WebJobsTriggered = WebJobsTriggered ?? new WebJobTriggeredSettings();
            WebJobsContinuous = WebJobsContinuous ?? new WebJobsContinuouSettings();
        }
    }

    /// <summary>
    /// A monitored resource group of a subscription.
    /// </summary>
    public class ResourceGroupSettings
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Whether Azure listed the group in the last run.
        /// </summary>
        [JsonIgnore]
        public bool Exists { get; set; }
    }

    /// <summary>
    /// Expiry thresholds, in days, of the subscription's App Service certificates.
    /// </summary>
    public class CertificateConfiguration : Limit
    {
        public bool Enabled { get; set; } = true;
        public string Description { get; set; }
        public CertificateConfiguration()
        {
            WarningLimit = 30;
            ErrorLimit = 14;
        }
    }

    /// <summary>
    /// Expiry thresholds, in days, of the secrets, keys and certificates in the subscription's Key Vaults.
    /// </summary>
    public class KeyVaultConfiguration : Limit
    {
        public bool Enabled { get; set; } = true;
        public string Description { get; set; }

        public KeyVaultConfiguration()
        {
            WarningLimit = 30;
            ErrorLimit = 14;
        }
    }

    public class ApplicationInsightsConfiguration
    {
        public List<ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();

        /// <summary>
        /// The Kusto queries every Application Insights offers, beside its own.
        /// </summary>
        public List<Data.KustoQuery> Queries { get; set; } = new List<Data.KustoQuery>();

        public List<Data.SpecificApplicationInsightsConfiguration> SpecificApplicationInsights { get; set; } = new List<Data.SpecificApplicationInsightsConfiguration>();
    }

    public class EventGridTopicConfiguration
    {
        public bool Enabled { get; set; } = true;
        public List<ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();
    }

    public class EventHubConfiguration
    {
        public bool Enabled { get; set; } = true;
        public List<ExcludeFilter> ExcludeFilters { get; set; } = new List<ExcludeFilter>();
    }

    public class APIManagementServiceConfiguration
    {
        public bool Enabled { get; set; } = true;
        public List<APIManagementServiceSettings> Services { get; set; } = new List<APIManagementServiceSettings>();
        public CertificateThreshold Certificates { get; set; } = new CertificateThreshold { Enabled = true, WarningLimit = 30, ErrorLimit = 14 };
    }

    /// <summary>
    /// An API Management service whose APIs are checked one by one.
    /// </summary>
    public class APIManagementServiceSettings
    {
        public string Name { get; set; }
        public List<SpecificApiSettings> SpecificConfigurations { get; set; } = new List<SpecificApiSettings>();
    }

    public class SpecificApiSettings
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Triggered Web Jobs: monitored when Enabled, with run count and duration thresholds.
    /// </summary>
    public class WebJobTriggeredSettings
    {
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The thresholds of single triggered Web Jobs, as the Edit action saves them.
        /// </summary>
        public List<WebJobsTriggeredSpecificSettings> SpecificWebJobs { get; set; } = new List<WebJobsTriggeredSpecificSettings>();
    }

    public class WebJobsTriggeredSpecificSettings
    {
        public string Name { get; set; }
        public string WebSite { get; set; }
        public string ResourceGroupName { get; set; }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public int DurationWarning { get; set; } = -1;
        public int DurationError { get; set; } = -1;
    }
}
