/*
 * Adapts the recommendation context lookups to the existing data managers: each of the four
 * members forwards its arguments unchanged to one injected manager or service and returns that
 * result as is, with no caching, validation or mapping in between.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Recommendations.Application;

/// <summary>
/// Default lookup source backed by the resource, C4 diagram, article and
/// article-recommendation managers.
/// </summary>
public sealed class ManagerRecommendationContextSource : IRecommendationContextSource
{
	private readonly ResourceManager _resources;
	private readonly IC4DiagramService _diagrams;
	private readonly ArticleManager _articles;
	private readonly ArticleRecommendationManager _recommendations;

	public ManagerRecommendationContextSource(
		ResourceManager resources,
		IC4DiagramService diagrams,
		ArticleManager articles,
		ArticleRecommendationManager recommendations)
	{
		_resources = resources;
		_diagrams = diagrams;
		_articles = articles;
		_recommendations = recommendations;
	}

	public Resource? GetResource(int resourceId) => _resources.GetById(resourceId);

	public Task<C4DiagramModel?> GetDiagramAsync(int diagramId) => _diagrams.GetByIdAsync(diagramId);

	public Article? GetBySlug(string slug) => _articles.GetBySlug(slug);

	/// <summary>
	/// Document type, features and take go through untouched, so this class sets no limit or
	/// default of its own on take.
	/// </summary>
	public List<ArticleRecommendation> Recommend(
		ArticleDocumentType documentType,
		RecommendationContextFeatures features,
		int? take) => _recommendations.Recommend(documentType, features, take);
}
