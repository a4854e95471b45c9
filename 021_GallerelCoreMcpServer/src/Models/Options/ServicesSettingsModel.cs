/*
 * Describes the Services root: a map from service name to an endpoint whose http entry holds one
 * base URL under the key 0.
 */
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The <c>Services</c> root section for this package.</summary>
[SettingsSection("Services", Order = 350, RootObject = true)]
public class ServicesSettingsModel
{
    public Dictionary<string, ServiceEndPointSettingsModel>? Services { get; set; }
}

/// <summary>One service entry under the <c>Services</c> root, naming its <c>Http</c> base URL.</summary>
public class ServiceEndPointSettingsModel
{
    [JsonPropertyName("http")]
    public ServiceUrlSettingsModel? Http { get; set; }
}

/// <summary>The <c>Http</c> base URL of a service endpoint.</summary>
public class ServiceUrlSettingsModel
{
    /// <summary>
    /// A C# name cannot start with a digit, so _0 carries both attributes to bind key 0 in JSON and
    /// in configuration.
    /// </summary>
    [JsonPropertyName("0")]
    [ConfigurationKeyName("0")]
    public string? _0 { get; set; }
}
