namespace Gallerel.Libraries.Core;
#nullable enable

/// <summary>
/// The nature of a connector's output and which Document Profile kind carries it.
/// </summary>
/// <param name="Key">Stable identifier; the Section Key a Document Profile Part carries.</param>
/// <param name="Title">The name an author sees when placing the section.</param>
/// <param name="Description">What the section observes and when to use it.</param>
/// <param name="ProfileKind">The Document Profile Kind this section can be stored in.</param>
/// <param name="Sample">A representative block document.</param>
/// <param name="Generator">The name of the connector that generates the section.</param>
public sealed record GeneratedSectionDefinition(
    string Key,
    string Title,
    string Description,
    string ProfileKind,
    string Sample,
    string Generator = "BizTalk");
