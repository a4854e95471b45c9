using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Base abstract class for MessageView.
/// </summary>
public abstract class MessageView : StandardItem
{
    /// <summary>
    /// Excluded from JSON output, so the id does not travel with serialised views.
    /// </summary>
    [JsonIgnore]
    public int? MessageViewId { get; set; }

    /// <summary>
    /// Table or Card
    /// </summary>
    public MessageViewType MessageViewType { get; set; }

    /// <summary>
    /// Permissions of the current user, checked by IsPermitted below.
    /// </summary>
    public List<Permission> UserPermissions { get; set; }

    /// <summary>
    /// Won't be translated!!
    /// </summary>
    public bool IsPermitted(PermissionObjectTypes objectType, int? objectId = null)
    {
        // An optional objectId narrows the check to a single object.
        return Permission.IsPermitted(UserPermissions, objectType, objectId);
    }

    public CustomizedColumsConfigurationType ShowCustomizedColumns { get; set; }
    public List<DisplayField> CustomizedColumns { get; set; }

    /// <summary>
    /// Used when ShowCustomizedColumns = Custom
    /// </summary>
    public DisplayFieldConfiguration CustomizedColumnsDisplayFieldConfiguration { get; set; }

    /// <summary>
    /// Integrations
    /// </summary>
    public List<Integration> Integrations { get; set; }

    /// <summary>
    /// Roles
    /// </summary>
    public List<Role> Roles { get; set; }

    /// <summary>
    /// Tags
    /// </summary>
    public List<ArticleTag> Tags { get; set; }
}
