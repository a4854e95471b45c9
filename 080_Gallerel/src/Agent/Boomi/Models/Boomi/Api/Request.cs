using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi.Api;

/// <summary>
/// Minimal JSON body that carries only an id, read as a Guid.
/// </summary>
public class Request
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
}
