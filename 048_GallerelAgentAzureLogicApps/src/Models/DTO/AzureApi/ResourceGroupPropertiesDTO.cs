/*
 * Reads only the provisioningState key from a resource group's properties.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
	
	public class ResourceGroupPropertiesDTO
	{
		[JsonPropertyName("provisioningState")]
		public string ProvisioningState { get; set; }
	}
}
