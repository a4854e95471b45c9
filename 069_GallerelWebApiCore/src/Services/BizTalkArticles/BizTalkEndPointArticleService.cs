/*
 * Builds the starting context for writing about one log End Point by loading it, matching its Log
 * Agent to an active BizTalk environment, and resolving the routes that fit its End Point type.
 * Calls run in a fixed order: the End Point is loaded, then the environments, then that
 * environment's route index, and then the route resolution. The building block article lookup and
 * the full route search come last, and both depend on the environment's LogAgentValueId. If the
 * End Point is missing it throws KeyNotFoundException, and any other failure to resolve throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Services.BizTalkArticles
{
    /// <summary>
    /// What the BizTalk article admin starts from when it is opened from a log End Point:
    /// the End Point resolved against the BizTalk routes of its Log Agent's environment,
    /// and the building block article for the endpoint when one exists.
    /// </summary>
    public sealed class BizTalkEndPointArticleContextDto
    {
        public int EndPointId { get; set; }
        public string EndPointName { get; set; } = string.Empty;
        public long LogAgentValueId { get; set; }
        public string EnvironmentName { get; set; } = string.Empty;

        /// <summary>What the endpoint is, as resolved from its End Point type.</summary>
        public string End { get; set; } = string.Empty;

        public string PortName { get; set; } = string.Empty;
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>The BizTalk building block the endpoint belongs to; null when none.</summary>
        public string BuildingBlock { get; set; }

        /// <summary>The building block article; null when none exists.</summary>
        public int? BuildingBlockArticleId { get; set; }

        /// <summary>Every application the endpoint's routes touch.</summary>
        public List<string> Applications { get; set; } = new List<string>();

        /// <summary>The endpoint's routes.</summary>
        public List<BizTalkRouteDto> Routes { get; set; } = new List<BizTalkRouteDto>();
    }

    public sealed class BizTalkEndPointArticleService : IBizTalkEndPointArticleService
    {
        /// <summary>
        /// Used as the ArgumentException message when no active environment matches the End Point's
        /// Log Agent, or when the End Point has no type.
        /// </summary>
        public const string NotBizTalkMessage = "This End Point does not belong to an active BizTalk Log Agent, so no BizTalk route can be found for it.";

        private readonly EndPointManager _endPoints;
        private readonly IBizTalkDiscoveryService _discovery;
        private readonly IBizTalkRouteSearchService _routes;
        /// <summary>
        /// Optional: when null, no article lookup happens and BuildingBlockArticleId is always
        /// null.
        /// </summary>
        private readonly IGeneratedDocumentWriter _documents;

        public BizTalkEndPointArticleService(EndPointManager endPoints, IBizTalkDiscoveryService discovery, IBizTalkRouteSearchService routes, IGeneratedDocumentWriter documents = null)
        {
            _endPoints = endPoints ?? throw new ArgumentNullException(nameof(endPoints));
            _discovery = discovery ?? throw new ArgumentNullException(nameof(discovery));
            _routes = routes ?? throw new ArgumentNullException(nameof(routes));
            _documents = documents;
        }

        // Looks up the building block article directly by its generation key.
        private int? LiveSnippetId(long logAgentValueId, string buildingBlockReference)
        {
            // Without a writer or a reference there is nothing to look up, so null is returned at
            // once.
            if (_documents is null || string.IsNullOrEmpty(buildingBlockReference))
                return null;

            // The invariant culture keeps the id free of culture-specific digits or separators, so
            // an id such as 1234 always becomes "1234" inside the key.
            var logAgentKey = BizTalkGenerationKeys.EnvironmentPrefix(logAgentValueId.ToString(CultureInfo.InvariantCulture));
            // The key is the environment prefix followed by "block:" and the reference, looked up
            // under "BizTalk".
            var generated = _documents.Find("BizTalk", logAgentKey + "block:" + buildingBlockReference);
            // A missing document and a deleted one both give no article id.
            var articleId = generated is { IsDeleted: false } ? generated.ArticleId : null;
            return articleId.HasValue ? new int?(articleId.Value) : null;
        }

        public async Task<BizTalkEndPointArticleContextDto> GetContextAsync(int endPointId, CancellationToken ct = default)
        {
            var endPoint = _endPoints.GetById(endPointId);
            // A null End Point, or one with no id, is treated as not found.
            if (endPoint?.EndPointId is null)
                throw new KeyNotFoundException($"End Point {endPointId} was not found.");

            var sourceId = endPoint.LogAgent?.LogAgentId;
            var environments = await _discovery.GetActiveEnvironmentsAsync(ct);
            // A missing or non-positive Log Agent id never matches. If several environments share
            // the source id, the first one wins.
            var environment = sourceId is > 0
                ? environments.FirstOrDefault(e => e.LogAgentSourceId == sourceId.Value)
                : null;

            // Only End Points of an active BizTalk environment with a known End Point type resolve to routes.
            var typeId = endPoint.EndPointType?.EndPointTypeId;
            if (environment is null || typeId is null)
                throw new ArgumentException(NotBizTalkMessage);

            var (model, routeIndex) = await _routes.GetRoutesAsync(environment.LogAgentValueId, ct);

            // Resolution uses the End Point's type, name and log text against this environment's
            // route index.
            var routeSet = BizTalkEndPointRoutes.Resolve(typeId.Value, endPoint.Name, endPoint.LogText, routeIndex);
            // Only receive locations, send ports and orchestration ports get past this check.
            if (routeSet.End == BizTalkEndPointRouteEnd.None)
                throw new ArgumentException("This End Point is not a BizTalk receive location, send port or orchestration port.");

            var context = new BizTalkEndPointArticleContextDto
            {
                EndPointId = endPoint.EndPointId!.Value,
                EndPointName = endPoint.Name ?? string.Empty,
                LogAgentValueId = environment.LogAgentValueId,
                EnvironmentName = environment.EnvironmentDisplayName,
                End = routeSet.End.ToString(),
                PortName = routeSet.PortName,
                ApplicationName = routeSet.ApplicationName,
                Applications = BizTalkRouteIndex.ApplicationsTouchedBy(routeSet.Routes),
                BuildingBlock = routeSet.BuildingBlockReference,
                BuildingBlockArticleId = LiveSnippetId(environment.LogAgentValueId, routeSet.BuildingBlockReference),
            };

            // With no routes, Routes keeps its empty default and no search is made.
            if (routeSet.Routes.Count > 0)
            {
                // Ordinal comparison makes ids match exactly, and duplicate ids collapse.
                var routeIds = routeSet.Routes.Select(route => route.Id).ToHashSet(StringComparer.Ordinal);
                var search = await _routes.SearchAsync(
                    environment.LogAgentValueId,
                    new BizTalkRouteQuery { RouteIds = routeIds, Take = 500 },
                    ct);
                context.Routes = search.Items.ToList();
            }

            return context;
        }
    }
}
