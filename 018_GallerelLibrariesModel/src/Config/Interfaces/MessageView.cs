/*
 * Holds the settings a message view is built from: its view type, the current user's permissions,
 * the customized columns with their display-field configuration, and the integrations and roles it
 * covers. Only IsPermitted has logic. It hands the stored permission list to the shared check in
 * Permission, so UserPermissions must be filled before permission questions are asked.
 * MessageViewId is skipped by Newtonsoft, so a serialized view carries no identifier. A
 * deserialized view has it null until code sets it.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Represents a base class for message view items, providing configuration options for message display, permissions, customization, and integration settings.
/// </summary>
/// <remarks>MessageView is an abstract base class intended to be inherited by specific message view implementations that define how messages are presented and interacted with in the system. It encapsulates common configuration properties related to message rendering, user permissions, column customization, integration options, and role assignments.</remarks>
public abstract class MessageView : StandardItem
{
    /// <summary>
    /// Gets or sets the unique identifier for the message view.
    /// </summary>
    /// <remarks>This property is excluded from JSON serialization. Use this identifier to reference a specific message view when performing operations such as updates or deletions.</remarks>
    [JsonIgnore]
    public int? MessageViewId { get; set; }

    /// <summary>
    /// Gets or sets the type of message view to display for the current message.
    /// </summary>
    public MessageViewType MessageViewType { get; set; }

    /// <summary>
    /// Gets or sets the collection of permissions associated with the current user.
    /// </summary>
    public List<Permission> UserPermissions { get; set; }

    /// <summary>
    /// Determines whether the current user has permission for a given object type and, optionally, a specific object instance.
    /// </summary>
    /// <param name="objectType">The type of object to check permissions for. Specifies the category of the object, such as SOLUTION or CATEGORY.</param>
    /// <param name="objectId">The unique identifier of the specific object instance to check permissions for. If null, permissions are checked at the object type level.</param>
    /// <returns>true if the user has permission for the given object type and object ID; otherwise, false.</returns>
    public bool IsPermitted(PermissionObjectTypes objectType, int? objectId = null)
    {
        // The static check receives the whole list, the requested object type and the optional id.
        // Passing no id asks about the object type as a whole rather than one instance. Each call
        // reads UserPermissions as it is at that moment, and this class keeps no cached result, so
        // replacing the list changes every later answer.
        return Permission.IsPermitted(UserPermissions, objectType, objectId);
    }

    /// <summary>
    /// Gets or sets the configuration option that determines how customized columns are displayed in the UI.
    /// </summary>
    /// <remarks>A column can only be customized by one user (editor/admin), that is why we can't
    /// Set this value = false, if a column is customized by another user.
    /// </remarks>
    public CustomizedColumsConfigurationType ShowCustomizedColumns { get; set; }

    /// <summary>
    /// Gets or sets the collection of display fields that are customized for the current view.
    /// </summary>
    public List<DisplayField> CustomizedColumns { get; set; }

    /// <summary>
    /// Gets or sets the configuration settings for display fields in customized columns.
    /// </summary>
    public DisplayFieldConfiguration CustomizedColumnsDisplayFieldConfiguration { get; set; }

    /// <summary>
    /// Gets or sets the collection of integrations associated with the current configuration.
    /// </summary>
    public List<Integration> Integrations { get; set; }

    /// <summary>
    /// Gets or sets the list of roles associated with the current user account.
    /// </summary>
    public List<Role> Roles { get; set; }
}
