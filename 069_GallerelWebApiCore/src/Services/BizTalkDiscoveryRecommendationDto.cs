namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Light-weight diagram-type recommendation for API/UI consumers of stored discovery runs.
/// </summary>
public record BizTalkDiscoveryRecommendationDto(
	string DiagramType,
	bool IsSuitable,
	string Reason,
	BizTalkRuntimeEvidenceStatusDto? RuntimeEvidence = null);
