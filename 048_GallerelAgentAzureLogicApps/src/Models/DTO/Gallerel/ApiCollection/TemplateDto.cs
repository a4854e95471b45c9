/*
 * Holds the items of the JSON data key as a list of untyped objects.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection
{
	public class TemplateDto
	{
		[JsonPropertyName("data")]
		public List<Object> data { get; set; }
	}
}
