/*
 * Serves a POST endpoint that turns a graph request into line-chart data for monitored web
 * services. The body is a JSON string deserialized into a GraphAction. Each requested resource is
 * matched against the web services in the current agent settings, and only matches in the web
 * service category add a dataset. Metrics come from IMetricsService through MetricesHelpers, or
 * else from the service's response time history, and the result is wrapped in an ApiCollectionDto.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Agent.WebServices.Helpers;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using System.Diagnostics;
using System.Reflection;

namespace Gallerel.Agent.WebServices.Controllers
{
	[ApiController]
	public class GraphController : Controller
	{
		private readonly ILogger<GraphController> _logger;
		private readonly MetricesHelpers _helper;
		private readonly IMetricsService _metricsService;
		private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettings;

		public GraphController(ILogger<GraphController> logger, MetricesHelpers helper, IMetricsService metricsService, IOptionsSnapshot<AgentSettingsModel> agentSettings)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_helper = helper ?? throw new ArgumentNullException(nameof(helper));
			_metricsService = metricsService ?? throw new ArgumentNullException(nameof(metricsService));

			// Add the IOptionsSnapshot to use dynamic config reload
			// If you want to read config one single time when service starts up use IOptions
			ArgumentNullException.ThrowIfNull(agentSettings, nameof(agentSettings));
			_agentSettings = agentSettings;
		}

		[HttpPost]
		[Route("/Graph")]
		public async Task<IActionResult> Graph([FromBody] string graphActionJson)
		{
			// The body is bound as a string holding JSON, so it is parsed twice: once by model
			// binding into a string and again here into a GraphAction.
			var graphAction = JsonConvert.DeserializeObject<GraphAction>(graphActionJson);

			var data = new GraphLineResponse { Labels = new List<double>(), Options = _helper.GetTimeScale(graphAction), Datasets = new List<LineDoubleDataSet>() };

			foreach (var resource in graphAction.Resources)
			{
				// Name matching uses a culture-aware, case-sensitive comparison, while the
				// category check below ignores case; the first configured web service with that
				// name wins.
				var webServiceFromSettings = _agentSettings.Value.Monitoring.WebServices.FirstOrDefault(c => string.Compare(c.Name, resource.Name) == 0);

				if (webServiceFromSettings != null && string.Compare(resource.CategoryName, CategoryTypeService.WebService.Name, true) == 0)
				{
					data.Name = "Free Memory";

					// Get metrics from the in-memory store first
					var inMemoryMetrics = _metricsService.GetMetrics(webServiceFromSettings.Name, webServiceFromSettings.Uri);
					// A non-null store entry is still passed through the helper with the graph
					// request, and an empty result from it also triggers the fallback below.
					var metrics = inMemoryMetrics != null
						? _helper.GetMetrics(graphAction, inMemoryMetrics)
						: null;

					// Fallback to the rolling response time history if no metrics were found.
					if (metrics == null || metrics.Count == 0)
					{
						metrics = webServiceFromSettings.ResponseTimesLastHistory?.GetData() ?? new List<Models.Metrics.IStatistic>();
					}

					// Add a date and time to labels
					if (data.Labels.Count == 0)
					{
						foreach (var metric in metrics)
						{
							data.Labels.Add(_helper.GetUnixTime(metric));
						}
					}

					// Add the metric as a dataset
					var dataset = _helper.ConvertFreeToLineIntDataSet(metrics);

					dataset = _helper.SetColor(dataset, DefaultColors.Green);

					data.Datasets.Add(dataset);
				}
			}

			var result = new ApiCollectionDto()
			{
				Collection = new CollectionDto()
				{
					Items = new List<ItemDto>(1) { new ItemDto { Data = data } },
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty
				}
			};

			return Ok(result);
		}
	}
}
