/*
 * Describes one selectable form option with attributes, display text, title and value, all strings
 * that default to empty rather than null.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models;

public class FormSelectValue
{
    [JsonPropertyName("attributes")]
    public string Attributes { get; set; } = string.Empty;

    [JsonPropertyName("displayValue")]
    public string DisplayValue { get; set; } = string.Empty;

    [JsonPropertyName("title")]
    public string Title { get; set; } = string.Empty;

    [JsonPropertyName("value")]
    public string Value { get; set; } = string.Empty;
}
