using System.Collections.Generic;
using System.ComponentModel;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Recommendations.Application;

/// <summary>
/// Thin tool DTO: callers give any combination of subject references; an existing
/// article is referenced by its slug.
/// </summary>
public record RecommendationContextDto(
	[Description("Id of a Resource to document")]
	int? ResourceId = null,
	[Description("Id of a C4 diagram (c4_list_diagrams)")]
	int? C4DiagramId = null,
	[Description("Id of a node within c4DiagramId; needs c4DiagramId")]
	int? C4NodeId = null,
	[Description("Slug of an existing article to find related documents for")]
	string? ArticleSlug = null,
	[Description("Free text describing the subject")]
	string? Text = null);

/// <summary>Tool-layer shape for one ranked candidate.</summary>
public record ArticleRecommendationDto(
	string Slug,
	string Title,
	byte DocumentType,
	double Score,
	IReadOnlyList<string> Reasons);

/// <summary>
/// Candidates plus what they were ranked against.
/// </summary>
public record RecommendationResultDto(
	IReadOnlyList<string> ContextSummary,
	IReadOnlyList<ArticleRecommendationDto> Candidates);

/// <summary>
/// Returns object rather than a typed result so the tool layer can pass through whatever shape the
/// implementation produces.
/// </summary>
public interface IRecommendationToolService
{
	/// <summary>
	/// The take argument is passed on unchanged from the tool; the tool descriptions advertise a
	/// range of 1 to 25 with a default of 10.
	/// </summary>
	Task<object> RecommendAsync(
		ArticleDocumentType documentType,
		RecommendationContextDto context,
		int? take = null,
		CancellationToken ct = default);
}
