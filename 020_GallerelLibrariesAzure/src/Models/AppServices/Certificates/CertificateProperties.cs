/*
 * Property bag for a certificate that Newtonsoft.Json fills from the "properties" object. Each
 * JSON key is mapped by attribute, and the nested hosting environment profile gets its own type.
 * Nothing is validated or decoded here, so blobs, the password and dates are kept as received.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.AppServices.Certificates;

public class CertificateProperties
{
    [JsonProperty("canonicalName")]
    public string CanonicalName { get; set; }

    [JsonProperty("cerBlob")]
    public string CerBlob { get; set; }

    /// <summary>
    /// Non-nullable, so an absent key leaves DateTime.MinValue rather than null.
    /// </summary>
    [JsonProperty("expirationDate")]
    public DateTime  ExpirationDate { get; set; }

    [JsonProperty("friendlyName")]
    public string FriendlyName { get; set; }

    [JsonProperty("hostNames")]
    public List<string> HostNames { get; set; }

    [JsonProperty("hostingEnvironmentProfile")]
    public HostingEnvironmentProfile HostingEnvironmentProfile { get; set; }

    /// <summary>
    /// Unlike the other keys, this one is capitalised; Newtonsoft.Json matches names
    /// case-insensitively when reading, so "issueDate" still binds, but writing emits "IssueDate".
    /// </summary>
    [JsonProperty("IssueDate")]
    public DateTime IssueDate { get; set; }

    [JsonProperty("issuer")]
    public string Issuer { get; set; }

    [JsonProperty("keyVaultId")]
    public string KeyVaultId { get; set; }

    [JsonProperty("keyVaultSecretName")]
    public string KeyVaultSecretName { get; set; }

    [JsonProperty("keyVaultSecretStatus")]
    public string KeyVaultSecretStatus { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    /// <summary>
    /// Kept as the raw string from the JSON; nothing in this class decodes it into certificate
    /// bytes.
    /// </summary>
    [JsonProperty("pfxBlob")]
    public string PfxBlob { get; set; }

    [JsonProperty("publicKeyHash")]
    public string PublicKeyHash { get; set; }

    [JsonProperty("selfLink")]
    public string SelfLink { get; set; }

    [JsonProperty("serverFarmId")]
    public string ServerFarmId { get; set; }

    [JsonProperty("siteName")]
    public string SiteName { get; set; }

    [JsonProperty("subjectName")]
    public string SubjectName { get; set; }

    [JsonProperty("thumbprint")]
    public string Thumbprint { get; set; }

    /// <summary>
    /// Nullable so a missing "valid" key reads as null, which stays distinct from an explicit
    /// false.
    /// </summary>
    [JsonProperty("valid")]
    public bool? Valid { get; set; }

    [JsonProperty("webSpace")]
    public string WebSpace { get; set; }

    [JsonProperty("tags")]
    public  Dictionary<string, string> Tags { get; set; }
}
