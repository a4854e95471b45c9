namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Response DTO for the C4 diagram generation bundle. Aggregates recommendations,
/// rendered diagrams, scope explanation, and coverage warnings.
/// </summary>
public record BizTalkC4DiagramBundleResult(
    List<BizTalkC4DiagramRecommendation> Recommendations,
    List<BizTalkC4DiagramResult> Diagrams,
    string ScopeExplanation,
    List<string> Warnings);

/// <summary>
/// Migration complexity assessment result.
/// </summary>
public record BizTalkMigrationComplexityAssessmentDto(
    string ApplicationName,
    string TargetPlatform,
    string Classification,
    int Score,
    List<MigrationComplexityFactorDto> ContributingFactors,
    List<string> PlatformRiskNotes,
    bool DtaDataAvailable,
    List<string> Warnings);

/// <summary>
/// One heuristic contributing factor to a migration complexity assessment.
/// </summary>
public record MigrationComplexityFactorDto(string Heuristic, string Description, int Points);

/// <summary>
/// Application dependency map DTO.
/// </summary>
public record BizTalkApplicationDependencyDto(
    string ApplicationName,
    List<string> ApplicationReferences,
    List<string> SharedSchemas,
    List<string> SharedMaps,
    List<string> SharedPipelines,
    List<string> SharedAssemblies,
    List<string> CrossApplicationBindings);

/// <summary>
/// Shared artifact DTO.
/// </summary>
public record BizTalkSharedResourceDto(
    string ArtifactType,
    string ArtifactName,
    List<string> Applications);
