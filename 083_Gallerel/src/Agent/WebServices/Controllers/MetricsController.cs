/*
 * Exposes metrics discovery and chart-description endpoints for monitored resources. GET metrics
 * returns one action describing the metrics_chart call when the filter matches the web service
 * category name, ignoring case, and an empty item list for any other filter. GET metrics_chart
 * checks the category and returns a fixed description of a response time line chart for the named
 * resource. Both wrap their data in an ApiCollectionDto with the request URL and the assembly file
 * version.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.WebServices.Helpers;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Agent.WebServices.Controllers
{
	[ApiController]
	public class MetricsController : ControllerBase
	{
		private readonly ILogger<MetricsController> _logger;
		private readonly MetricesHelpers _helper;
		private readonly Monitoring _agentSettings;

		public MetricsController(
			ILogger<MetricsController> logger,
			MetricesHelpers helper,
			IOptionsSnapshot<AgentSettingsModel> agentSettings)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_helper = helper ?? throw new ArgumentNullException(nameof(helper));

			// Add the IOptionsSnapshot to use dynamic config reload
			// If you want to read config one single time when service starts up use IOptions
			ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));
			// Only the Monitoring section is kept, read from the snapshot when the controller is
			// constructed.
			_agentSettings = agentSettings.Value.Monitoring;
		}

		[HttpGet]
		[Route("metrics")]
		public IActionResult Metrics(string filter = "")
		{
			var moreOptions = GetMetrics(filter);

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = moreOptions == null
						? new List<ItemDto>()
						: new List<ItemDto>(1) { new ItemDto { Data = moreOptions } },
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty
				}
			};

			return Ok(apiCollectionDto);
		}

		private ActionDto? GetMetrics(string filter = "")
		{
			// Stays null unless the filter matches a case below, which the caller turns into an
			// empty collection.
			ActionDto? returnActionDto = null;

			// Shared field definitions to avoid code duplication
			var resourceNameField = new FieldDto
			{
				Name = "resourceName",
				FieldType = FieldTypeDto.HiddenInputText,
				Description = "Name of the resource"
			};
			var categoryField = new FieldDto
			{
				Name = "categoryName",
				FieldType = FieldTypeDto.HiddenInputText,
				Description = "Name of the category"
			};
			var applicationNameField = new FieldDto
			{
				Name = "applicationName",
				FieldType = FieldTypeDto.HiddenInputText,
				Description = "Name of the application"
			};

			// Map metrics availability by category
			switch (filter)
			{
				// A discard pattern with a guard makes this a case-insensitive comparison rather
				// than a constant case label.
				case var _ when string.Compare(filter, CategoryTypeService.WebService.Name, true) == 0:
					// The ActionId is a fixed literal, so every call returns the same id; the
					// three field names must stay equal to the Metrics_Chart query parameter
					// names.
					returnActionDto = new ActionDto
					{
						ActionId = Guid.Parse("2B4E9D56-157F-487B-92D2-E25D2658CD58"),
						Name = "Metrics_Chart",
						DisplayName = "Response time chart",
						Description = "Show the response time chart",
						Method = "GET",
						Fields = new List<FieldDto> { resourceNameField, categoryField, applicationNameField }
					};
					break;
			}

			return returnActionDto;
		}

		[HttpGet]
		[Route("metrics_chart")]
		public IActionResult Metrics_Chart([FromQuery] string resourceName, [FromQuery] string categoryName, [FromQuery] string applicationName)
		{
			try
			{
				// Null query values become empty strings before unescaping, so the category check
				// below never sees null.
				resourceName = Uri.UnescapeDataString(resourceName ?? string.Empty);
				categoryName = Uri.UnescapeDataString(categoryName ?? string.Empty);
				applicationName = Uri.UnescapeDataString(applicationName ?? string.Empty);

				// Only the web service category has charts; any other value, including a missing
				// one, gets a 400 with an error object.
				if (!string.Equals(categoryName, CategoryTypeService.WebService.Name, StringComparison.OrdinalIgnoreCase))
				{
					return BadRequest(new { error = new { code = "400", title = "Bad Category", message = $"The Category '{categoryName}' does not support metrics charts. Only WebService category has response time charts." } });
				}

				// The chart description is fixed except for the resource name in the icon title.
				var data = new
				{
					name = "Response time chart",
					id = "chart",
					icon = new
					{
						markup = "fa-heartbeat",
						title = $"Response time for {resourceName}"
					},
					options = new
					{
						@type = "line",
						time = "past hour",
						size = 10,
						height = new
						{
							strict = "200px"
						}
					},
					graphTypes = new List<string>
					{
						"line"
					},
					supportedTimes = new List<string> {
						"past 15 min",
						"past hour",
						"past day",
						"past week",
						"last"
					}
				};

				var result = new ApiCollectionDto
				{
					Collection = new CollectionDto
					{
						Items = new List<ItemDto>(1) { new ItemDto { Data = data } },
						Href = new Uri(HttpContext.Request.GetDisplayUrl()),
						Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty,
						Template = new TemplateDto
						{
							data = new List<object?> { null }
						}
					}
				};

				return Ok(result);
			}
			catch (Exception ex)
			{
				// Any exception is logged with the decoded resource name and returned as a 500
				// whose message includes the exception text.
				_logger.LogError(ex, "Failed to get metrics chart for resource '{ResourceName}'", resourceName);
				return StatusCode(500, new { error = new { code = "500", title = "Exception", message = $"Failed to get metrics chart for '{resourceName}': {ex.Message}" } });
			}
		}
	}
}
