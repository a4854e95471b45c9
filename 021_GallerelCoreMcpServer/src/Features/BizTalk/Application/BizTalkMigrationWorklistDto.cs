using System.ComponentModel;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Deterministic migration worklist grouped by readiness and timing category
/// for one BizTalk application.
/// </summary>
/// <param name="ApplicationName">BizTalk application name.</param>
/// <param name="TargetPlatform">Target platform label.</param>
/// <param name="Sections">Grouped worklist sections.</param>
/// <param name="ComplexityClassification">Overall complexity rating (Low, Medium, or High).</param>
/// <param name="Warnings">Partial-data or coverage warnings.</param>
public record BizTalkMigrationWorklistDto(
    [property: Description("BizTalk application name.")]
    string ApplicationName,
    [property: Description("Target Gallerel platform (e.g., Gallerel v7.11).")]
    string TargetPlatform,
    [property: Description("Overall migration complexity (Low, Medium, or High).")]
    string ComplexityClassification,
    [property: Description("Grouped migration sections (automation-ready, sync adapter, async remap, etc.).")]
    List<MigrationWorklistSectionDto> Sections,
    [property: Description("Warnings about data coverage or inferred structures.")]
    List<string> Warnings);

/// <summary>
/// Migration worklist section grouped by timing category.
/// </summary>
/// <param name="SectionName">Section title.</param>
/// <param name="ScopeLabel">Timing label or scope description.</param>
/// <param name="Items">Grouped items.</param>
public record MigrationWorklistSectionDto(
    [property: Description("Migration readiness category title (e.g., \"Automation Ready\").")]
    string SectionName,
    [property: Description("Brief scope or time estimate (e.g., \"Bulk import up to 100 items\").")]
    string ScopeLabel,
    [property: Description("Migration items in this section.")]
    List<MigrationWorklistItemDto> Items);

/// <summary>
/// One migration worklist item.
/// </summary>
/// <param name="Title">Item title.</param>
/// <param name="Description">Item detail.</param>
public record MigrationWorklistItemDto(
    [property: Description("Item identifier (e.g., Send port name).")]
    string Title,
    [property: Description("Migration action or manual requirement.")]
    string Description);
