using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.Agent
{
	/// <summary>
	/// Adds a Data string to the action request's three names.
	/// </summary>
	public class ActionPostRequestWithData : ActionPostRequest
	{
		public string Data { get; set; }

	}
}
