/*
 * Names the resource, application and category that a posted action targets.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.Agent
{
    public class ActionPostRequest
	{
		public string ResourceName { get; set; }

		public string ApplicationName { get; set; }

		public string CategoryName { get; set; }

	}
}
