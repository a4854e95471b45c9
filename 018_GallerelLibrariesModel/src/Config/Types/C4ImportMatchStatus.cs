namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Status of entity matching for import.
/// </summary>
public enum C4ImportMatchStatus
{
    /// <summary>Matched.</summary>
    Matched = 0,
    /// <summary>Match found but with a name conflict.</summary>
    NameConflict = 1,
    /// <summary>Not found.</summary>
    NotFound = 2,
    /// <summary>Placeholder for future entity.</summary>
    Placeholder = 3,
    ExactMatch = Matched,
    NoMatch = NotFound,
    Unmatched = NotFound,
    Conflict = NameConflict,
    Ambiguous = 4,
    AutoResolved = 5,
}
