namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// 🔑 Describes roles for restrictions in searches.
/// </summary>
public enum RestrictionType
{
    /// <summary>
    /// 🔘 Indicates if not restricted
    /// </summary>
    Unrestricted = 0,

    /// <summary>
    /// 🔘 Indicates if restricted
    /// </summary>
    Restricted = 1,
    FilterGroup = 2,
    Search = 3,
    Restriction = Restricted,
    SearchField = 4,
    None = Unrestricted,
    LogViewRestriction = 5
}
