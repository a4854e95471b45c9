/*
 * Holds what a documentation card needs to link articles to one entity, including its permissions
 * and read-only flag.
 */
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebClientCore.Models.Cards
{
public class DocumentationCard
    {
public ArticleLinkEntityType EntityType { get; set; }
    
    public PermissionObjectTypes? EntityModifyPermission { get; set; }
    /// <summary>
    /// Enum arithmetic yields the member whose value is one below EntityModifyPermission, or null
    /// when that is unset.
    /// </summary>
    public PermissionObjectTypes? EntityCreatePermission => EntityModifyPermission is null ? null : EntityModifyPermission - 1;

    public bool IsReadOnly { get; set; }

public string NgEntityId { get; set; } = string.Empty;
        public string EntityDisplayName { get; set; } = string.Empty;
    
        public string PickerModalId => "DocumentationCardArticlePicker";
    }
}
