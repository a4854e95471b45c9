using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     FilterGroupsModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class FilterGroupsModal : EditModal
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FilterGroupsModal" /> class.
    /// </summary>
    public FilterGroupsModal()
    {
        // An empty prefix rather than null lets views concatenate it into names and ids without a
        // null check.
        NameIdPrefix = string.Empty;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [show avialable].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show avialable]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowAvialable { get; set; }

    /// <summary>
    /// Gets or sets the name id prefix.
    /// </summary>
    /// <value>
    /// The name id prefix.
    /// </value>
    public string NameIdPrefix { get; set; }
    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    /// <value>
    /// The mode.
    /// </value>
    public FilterGroupsModalMode Mode { get; set; }

    /// <summary>
    /// Gets or sets the log view identifier.
    /// </summary>
    /// <value>
    /// The log view identifier.
    /// </value>
    public int? LogViewId { get; set; }

    /// <summary>
    /// FilterGroupsModalMode
    /// </summary>
    public enum FilterGroupsModalMode
    {
        /// <summary>
        /// Values start at 1, so the default value 0 of an unset Mode matches no member.
        /// </summary>
        SearchFields = 1,
        Restrictions = 2,
        PostGroups = 3
    }
}
