/*
 * Shapes the JSON of container apps and their managed environments into plain classes. No member
 * carries a JsonProperty attribute, so JSON keys are matched to these property names as they
 * stand. ContainerApp nests its own SystemDataDto and PropertiesDto, which hide the
 * namespace-level classes of the same names inside ContainerApp. Environment, outside that scope,
 * uses the namespace-level ones. Both top-level classes derive subscription and resource group
 * from the Id path in the same way, and several deep settings are typed object so their shape is
 * left as received.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ContainerApps
{
    public class ContainerApp : AzureResourceReference
    {
        /// <summary>
        /// Splitting an Id like /subscriptions/sub1/resourceGroups/rg1/providers/... on '/' gives
        /// an empty first entry, so index 2 is sub1. A blank Id or one without a slash yields null.
        /// One with a slash but fewer than three parts after the split makes the indexer throw
        /// IndexOutOfRangeException.
        /// </summary>
        public string SubscriptionId => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[2] : null;

        /// <summary>
        /// Uses the same split as SubscriptionId; index 4 is rg1 in that example. The Id needs at
        /// least five parts after the split, or this throws IndexOutOfRangeException.
        /// </summary>
        public string ResourceGroupName => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[4] : null;

        /// <summary>
        /// Declared here rather than inherited, since AzureResourceReference carries only id, name
        /// and type.
        /// </summary>
        public string Location { get; set; }

        public Dictionary<string, string> Tags { get; set; }

        /// <summary>
        /// Resolves to the nested ContainerApp.SystemDataDto below, not the namespace-level class
        /// with identical members.
        /// </summary>
        public SystemDataDto SystemData { get; set; }

        /// <summary>
        /// Resolves to the nested ContainerApp.PropertiesDto, whose app-specific members differ
        /// from the environment's PropertiesDto.
        /// </summary>
        public PropertiesDto Properties { get; set; }

        public IdentityDto Identity { get; set; }

        public class SystemDataDto
        {
            public string CreatedBy { get; set; }
            public string CreatedByType { get; set; }
            public DateTime CreatedAt { get; set; }
            public string LastModifiedBy { get; set; }
            public string LastModifiedByType { get; set; }
            public DateTime LastModifiedAt { get; set; }
        }

        public class PropertiesDto
        {
            public string ProvisioningState { get; set; }
            public string RunningStatus { get; set; }
            public string ManagedEnvironmentId { get; set; }
            public string EnvironmentId { get; set; }
            public string WorkloadProfileName { get; set; }
            public List<string> OutboundIpAddresses { get; set; }
            public string LatestRevisionName { get; set; }
            public string LatestReadyRevisionName { get; set; }
            public string LatestRevisionFqdn { get; set; }
            public string CustomDomainVerificationId { get; set; }
            public ConfigurationDto Configuration { get; set; }
            public TemplateDto Template { get; set; }
            public string EventStreamEndpoint { get; set; }
            public List<string> DelegatedIdentities { get; set; }
        }

        /// <summary>
        /// Secrets, Registries, Dapr and Service are typed object. Whatever JSON arrives there is
        /// held without a fixed shape and must be inspected at run time.
        /// </summary>
        public class ConfigurationDto
        {
            public object Secrets { get; set; }
            public string ActiveRevisionsMode { get; set; }
            public IngressDto Ingress { get; set; }
            public object Registries { get; set; }
            public object Dapr { get; set; }
            /// <summary>
            /// Nullable, so an absent value stays null instead of becoming 0.
            /// </summary>
            public int? MaxInactiveRevisions { get; set; }
            public object Service { get; set; }
        }

        /// <summary>
        /// External, TargetPort, ExposedPort and AllowInsecure are non-nullable. A missing key
        /// reads as false or 0, which cannot be told apart from an explicit false or 0.
        /// </summary>
        public class IngressDto
        {
            public string Fqdn { get; set; }
            public bool External { get; set; }
            public int TargetPort { get; set; }
            public int ExposedPort { get; set; }
            public string Transport { get; set; }
            public List<TrafficDto> Traffic { get; set; }
            public object CustomDomains { get; set; }
            public bool AllowInsecure { get; set; }
            public object IpSecurityRestrictions { get; set; }
            public object CorsPolicy { get; set; }
            public object ClientCertificateMode { get; set; }
            public object StickySessions { get; set; }
        }

        public class TrafficDto
        {
            /// <summary>
            /// Weight and LatestRevision default to 0 and false when the JSON omits them.
            /// </summary>
            public int Weight { get; set; }
            public bool LatestRevision { get; set; }
        }

        public class TemplateDto
        {
            public string RevisionSuffix { get; set; }
            /// <summary>
            /// Typed object, so a number, string or null here is accepted without conversion.
            /// </summary>
            public object TerminationGracePeriodSeconds { get; set; }
            /// <summary>
            /// Containers holds typed ContainerDto entries, while InitContainers, Volumes and
            /// ServiceBinds stay untyped object.
            /// </summary>
            public List<ContainerDto> Containers { get; set; }
            public object InitContainers { get; set; }
            public ScaleDto Scale { get; set; }
            public object Volumes { get; set; }
            public object ServiceBinds { get; set; }
        }

        public class ContainerDto
        {
            public string Image { get; set; }
            public string Name { get; set; }
            public ResourcesDto Resources { get; set; }
        }

        public class ResourcesDto
        {
            /// <summary>
            /// Cpu is a double, so fractional values such as 0.5 fit. Memory and EphemeralStorage
            /// are strings that keep whatever unit text the JSON gives.
            /// </summary>
            public double Cpu { get; set; }
            public string Memory { get; set; }
            public string EphemeralStorage { get; set; }
        }

        public class ScaleDto
        {
            /// <summary>
            /// MinReplicas is nullable and MaxReplicas is not. Only a missing minimum can be told
            /// apart from zero; a missing maximum reads as 0.
            /// </summary>
            public int? MinReplicas { get; set; }
            public int MaxReplicas { get; set; }
            public object Rules { get; set; }
        }

        public class IdentityDto
        {
            /// <summary>
            /// Only the identity type is bound; other identity keys in the JSON have no property to
            /// land in.
            /// </summary>
            public string Type { get; set; }
        }
    }

    /// <summary>
    /// Managed environment model. It does not nest its own classes, so it uses the namespace-level
    /// SystemDataDto and PropertiesDto.
    /// </summary>
    public class Environment : AzureResourceReference
    {
        public string Location { get; set; }

        public Dictionary<string, string> Tags { get; set; }

        public SystemDataDto SystemData { get; set; }

        public PropertiesDto Properties { get; set; }

        /// <summary>
        /// Same path split as ContainerApp.SubscriptionId, with the same null and throw cases.
        /// </summary>
        public string SubscriptionId => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[2] : null;

        /// <summary>
        /// Index 4 of the split Id, as in ContainerApp.ResourceGroupName, so the same five-part
        /// minimum applies.
        /// </summary>
        public string ResourceGroupName => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[4] : null;
    }

    /// <summary>
    /// Same members as ContainerApp.SystemDataDto. CreatedAt and LastModifiedAt are non-nullable,
    /// so missing times read as DateTime.MinValue.
    /// </summary>
    public class SystemDataDto
    {
        public string CreatedBy { get; set; }
        public string CreatedByType { get; set; }
        public DateTime CreatedAt { get; set; }
        public string LastModifiedBy { get; set; }
        public string LastModifiedByType { get; set; }
        public DateTime LastModifiedAt { get; set; }
    }

    /// <summary>
    /// Environment properties, used by Environment only. The log, KEDA, Dapr, domain, workload
    /// profile and peer authentication settings map to the small classes that follow.
    /// </summary>
    public class PropertiesDto
    {
        public string ProvisioningState { get; set; }
        public string DaprAIInstrumentationKey { get; set; }
        public string DaprAIConnectionString { get; set; }
        /// <summary>
        /// Left as object, so the virtual network configuration object is kept as it arrives.
        /// </summary>
        public object VnetConfiguration { get; set; }
        public string DefaultDomain { get; set; }
        public string StaticIp { get; set; }
        public AppLogsConfigurationDto AppLogsConfiguration { get; set; }
        /// <summary>
        /// Non-nullable, so an absent zoneRedundant reads as false.
        /// </summary>
        public bool ZoneRedundant { get; set; }
        public KedaConfigurationDto KedaConfiguration { get; set; }
        public DaprConfigurationDto DaprConfiguration { get; set; }
        public string EventStreamEndpoint { get; set; }
        public CustomDomainConfigurationDto CustomDomainConfiguration { get; set; }
        /// <summary>
        /// Each profile carries a type and a name; an absent list stays null rather than empty.
        /// </summary>
        public List<WorkloadProfileDto> WorkloadProfiles { get; set; }
        public string InfrastructureResourceGroup { get; set; }
        public PeerAuthenticationDto PeerAuthentication { get; set; }
    }

    public class AppLogsConfigurationDto
    {
        public string Destination { get; set; }
        public LogAnalyticsConfigurationDto LogAnalyticsConfiguration { get; set; }
    }

    public class LogAnalyticsConfigurationDto
    {
        public string CustomerId { get; set; }
        public string SharedKey { get; set; }
    }

    public class KedaConfigurationDto
    {
        public string Version { get; set; }
    }

    public class DaprConfigurationDto
    {
        public string Version { get; set; }
    }

    public class CustomDomainConfigurationDto
    {
        public string CustomDomainVerificationId { get; set; }
        public string DnsSuffix { get; set; }
        public string CertificateValue { get; set; }
        public string CertificatePassword { get; set; }
        public string Thumbprint { get; set; }
        public string SubjectName { get; set; }
        /// <summary>
        /// Nullable, unlike the other timestamps in this file, so a missing expiration stays null.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
    }

    public class WorkloadProfileDto
    {
        public string WorkloadProfileType { get; set; }
        public string Name { get; set; }
    }

    public class PeerAuthenticationDto
    {
        /// <summary>
        /// Mtls wraps a single Enabled flag, so reading it needs null checks on both
        /// PeerAuthentication and Mtls.
        /// </summary>
        public MtlsDto Mtls { get; set; }
    }

    public class MtlsDto
    {
        public bool Enabled { get; set; }
    }
}
