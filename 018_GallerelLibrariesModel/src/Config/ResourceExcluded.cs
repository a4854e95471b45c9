/*
 * Inherits every Resource member and adds a free-text exclusion note and an optional
 * ExcludeUntilDateTime.
 */
namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// ResourceExcluded
/// </summary>
public class ResourceExcluded : Resource
{
    /// <summary>
    /// ExcludeNote
    /// </summary>
    public string ExcludeNote
    {
        get;
        set;
    }

    /// <summary>
    /// ExcludeUntilDateTime
    /// </summary>
    public DateTime? ExcludeUntilDateTime
    {
        get;
        set;
    }
}
