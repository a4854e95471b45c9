namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// The typed contract for one integration type's scope-client rules.
/// </summary>
public sealed record C4ScopeClientRule(
    IReadOnlyList<int> Allowed,
    bool RequiredOnImport,
    string Label);
