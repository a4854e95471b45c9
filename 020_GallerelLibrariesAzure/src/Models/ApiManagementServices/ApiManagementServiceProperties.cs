/*
 * Maps the properties of an API Management service instance to and from JSON with Newtonsoft.Json.
 * The top-level class holds publisher details, provisioning state, endpoint URLs, IP address lists
 * and network settings. It refers to smaller contracts for additional locations, virtual network
 * configuration, certificates, API version constraints and hostname configurations. Additional
 * locations reuse the same virtual network and certificate contracts as the service itself. All
 * data moves only through attribute-driven serialization; no member holds logic.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class ApiManagementServiceProperties
{
	[JsonProperty("publisherEmail")]
    public string PublisherEmail { get; set; }

	[JsonProperty("publisherName")]
    public string PublisherName { get; set; }

	[JsonProperty("notificationSenderEmail")] 
    public string NotificationSenderEmail { get; set; }

	[JsonProperty("provisioningState")] 
    public string ProvisioningState { get; set; }

	[JsonProperty("targetProvisioningState")] 
    public string TargetProvisioningState { get; set; }

	[JsonProperty("createdAtUtc")] 
    public string CreatedAtUtc { get; set; }

	[JsonProperty("gatewayUrl")] 
    public string GatewayUrl { get; set; }

	[JsonProperty("gatewayRegionalUrl")]
    public string GatewayRegionalUrl { get; set; }

	[JsonProperty("portalUrl")]
    public string PortalUrl { get; set; }

	[JsonProperty("developerPortalUrl")]
    public string DeveloperPortalUrl { get; set; }

	[JsonProperty("managementApiUrl")]
    public string ManagementApiUrl { get; set; }

	[JsonProperty("scmUrl")]
    public string ScmUrl { get; set; }

	/// <summary>
	/// Each address list stays null, not empty, when its key is absent.
	/// </summary>
	[JsonProperty("publicIPAddresses")]
    public List<string> PublicIPAddresses { get; set; }

	[JsonProperty("privateIPAddresses")]
    public List<string> PrivateIPAddresses { get; set; }

    /// <summary>
    /// Each entry describes one extra region, with its own SKU, network settings and certificates.
    /// </summary>
    [JsonProperty("additionalLocations")]
    public List<AdditionalLocation> AdditionalLocations { get; set; }

	[JsonProperty("virtualNetworkConfiguration")]
    public VirtualNetworkConfiguration VirtualNetworkConfiguration { get; set; }

	[JsonProperty("virtualNetworkType")]
    public string VirtualNetworkType { get; set; }

	[JsonProperty("natGatewayState")]
    public string NatGatewayState { get; set; }

	[JsonProperty("outboundPublicIPAddresses")]
    public List<string> OutboundPublicIPAddresses { get; set; }

	[JsonProperty("publicIpAddressId")] 
    public string PublicIpAddressId { get; set; }

	[JsonProperty("publicNetworkAccess")] 
    public string PublicNetworkAccess { get; set; }

	/// <summary>
	/// The JSON array of private endpoint connections.
	/// </summary>
	[JsonProperty("privateEndpointConnections")]
    public List<RemotePrivateEndpointConnectionWrapper> PrivateEndpointConnections { get; set; }

	[JsonProperty("platformVersion")] 
    public string PlatformVersion { get; set; }

	[JsonProperty("certificates")]
    public List<CertificateConfiguration> Certificates { get; set; }

	[JsonProperty("apiVersionConstraint")]
    public ApiVersionConstraint ApiVersionConstraint { get; set; }

	[JsonProperty("hostnameConfigurations")]
    public List<HostNameConfiguration> HostnameConfigurations { get; set; }

	/// <summary>
	/// Values are typed as object, so nested JSON objects or arrays arrive as JObject or JArray,
	/// while strings, numbers and booleans arrive as their primitive values.
	/// </summary>
	[JsonProperty("customProperties")]
    public Dictionary<string, object> CustomProperties { get; set; }
}

public class AdditionalLocation
{
	/// <summary>
	/// False when the key is absent.
	/// </summary>
	[JsonProperty("disableGateway")]
    public bool DisableGateway { get; set; }

	[JsonProperty("gatewayRegionalUrl")] 
    public string GatewayRegionalUrl { get; set; }

	[JsonProperty("location")] 
    public string Location { get; set; }

	[JsonProperty("privateIPAddresses")]
    public List<string> PrivateIPAddresses { get; set; }

    /// <summary>
    /// The C# name differs in spelling, but the JsonProperty attribute binds it to the
    /// publicIPAddresses key, so the spelling has no effect on serialization.
    /// </summary>
    [JsonProperty("publicIPAddresses")]
    public List<string> PublicPAddresses { get; set; }

    /// <summary>
    /// Fully qualified to the SKU type in the Base models namespace.
    /// </summary>
    [JsonProperty("sku")]
    public Gallerel.Libraries.Azure.Models.Base.SKU SKU { get; set; }

    [JsonProperty("virtualNetworkConfiguration")]
    public VirtualNetworkConfiguration VirtualNetworkConfiguration { get; set; }

	[JsonProperty("virtualNetworkType")] 
    public string VirtualNetworkType { get; set; }

	[JsonProperty("certificates")]
    public List<CertificateConfiguration> Certificates { get; set; }
}

public class VirtualNetworkConfiguration
{
	[JsonProperty("subnetResourceId")]
    public string SubnetResourceId { get; set; }

	/// <summary>
	/// The key is all lower case. On read, Newtonsoft.Json falls back to a case-insensitive match
	/// if no exact match is found, while on write this exact spelling is emitted.
	/// </summary>
	[JsonProperty("subnetname")] 
    public string Subnetname { get; set; }

	[JsonProperty("vnetid")] 
    public string VNetId { get; set; }
}

public class CertificateConfiguration
{
    /// <summary>
    /// Written under the capitalized key Certificate. On read, a lower-case certificate key still
    /// binds through the case-insensitive fallback.
    /// </summary>
    [JsonProperty("Certificate")]
    public CertificateInformation Certificate { get; set; }

	[JsonProperty("certificatePassword")] 
    public string CertificatePassword { get; set; }

	[JsonProperty("encodedCertificate")] 
    public string EncodedCertificate { get; set; }

	[JsonProperty("storeName")] 
    public string StoreName { get; set; }
}

public class CertificateInformation
{
	/// <summary>
	/// Kept as a string; this class does no date handling of its own.
	/// </summary>
	[JsonProperty("expiry")] 
    public string Expiry { get; set; }

	[JsonProperty("subject")] 
    public string Subject { get; set; }

	[JsonProperty("thumbprint")] 
    public string Thumbprint { get; set; }
}

public class ApiVersionConstraint
{
	[JsonProperty("minApiVersion")] 
    public string MinApiVersion { get; set; }
}

/// <summary>
/// Shares the certificate fields with CertificateConfiguration and adds hostname, Key Vault and
/// client certificate settings.
/// </summary>
public class HostNameConfiguration
{
    [JsonProperty("Certificate")]
    public CertificateInformation Certificate { get; set; }

	[JsonProperty("certificatePassword")] 
    public string CertificatePassword { get; set; }

	/// <summary>
	/// False when the key is absent, as is NegotiateClientCertificate below.
	/// </summary>
	[JsonProperty("defaultSslBinding")] 
    public bool DefaultSslBinding { get; set; }

	[JsonProperty("encodedCertificate")] 
    public string EncodedCertificate { get; set; }

	[JsonProperty("hostName")] 
    public string HostName { get; set; }

	[JsonProperty("identityClientId")] 
    public string IdentityClientId { get; set; }

	[JsonProperty("keyVaultId")] 
    public string KeyVaultId { get; set; }

	[JsonProperty("negotiateClientCertificate")] 
    public bool NegotiateClientCertificate { get; set; }

	[JsonProperty("type")] 
    public string Type { get; set; }

	[JsonProperty("certificateSource")] 
    public string CertificateSource { get; set; }

	[JsonProperty("certificateStatus")] 
    public string CertificateStatus { get; set; }
}
