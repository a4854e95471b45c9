namespace Gallerel.Libraries.Core;

/// <summary>
/// Describes where a generated Section of documentation comes from and what it looks like.
/// </summary>
/// <param name="Key">Stable identity, for example <c>element-cards@1.0.0.0</c> or <c>log-variable-catalog@atm-debit</c>.</param>
/// <param name="Title">Heading written above the table.</param>
/// <param name="Description">One sentence describing the table.</param>
/// <param name="ProfileKind">The ProfileKind a generated Element Card carries; empty for other sections.</param>
/// <param name="Sample">A synthetic value used when no real ProfileKind instance is available; never production data.</param>
public sealed record GeneratedSectionDefinition(
    string Key,
    string Title,
    string Description,
    string ProfileKind,
    string Sample,
    string Generator = "BizTalk");
