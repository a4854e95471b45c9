/*
 * Query options for an Azure API request, where top serializes as "$top".
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;

public class Options
{
  [JsonPropertyName("$top")]
  public int top { get; set; }

  public string dataset { get; set; }
}
