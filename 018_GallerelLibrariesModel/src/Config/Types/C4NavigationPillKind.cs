namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Kind of navigation pill a diagram link shows; None (the default) means no pill.
/// </summary>
public enum C4NavigationPillKind
{
    None,
    Explicit,
    ZoomOut,
    DrillDown,
    Relationship,
    RelatedDiagrams,
    OwnerNavigation,
    NavigationUp,
    Navigation,
    Unspecified
}
