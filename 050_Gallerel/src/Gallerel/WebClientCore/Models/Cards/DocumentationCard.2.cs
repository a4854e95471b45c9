using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Models.Cards;

/// <summary>
///     Documentation card model
/// </summary>
public class DocumentationCard
{
    /// <summary>
    /// Get Entity Id.
    /// </summary>
    /// <value>
    /// Id of the entity.
    /// </value>
    public string NgEntityId { get; set; } = string.Empty;

    /// <summary>
    /// Gets the name of the entity that the Article is linked to.
    /// </summary>
    public string EntityDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    public ArticleLinkEntityType EntityType { get; set; }

    /// <summary>
    /// Gets or sets the entity modify permission.
    /// </summary>
    /// <value>
    /// The entity modify permission.
    /// </value>
    public PermissionObjectTypes EntityModifyPermission { get; set; }

    /// <summary>
    /// Not Editable?
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Gets the picker modal identifier.
    /// </summary>
    /// <value>
    /// The picker modal identifier.
    /// </value>
    public string PickerModalId
    {
        get
        {
            // The id is fixed, so every documentation card on a page refers to the same picker
            // modal element.
            return "DocumentationCardArticlePicker";
        }
    }
}
