using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.AspNetCore.Helpers
{
  /// <summary>
  /// Helper class for plugin security and permission filtering.
  /// </summary>
  public static class PluginSecurityHelper
  {
    /// <summary>
    /// Header name to identify requests from plugin iframes.
    /// </summary>
    public const string IsIframeHeader = "X-Gallerel-IsIframe";

    /// <summary>
    /// Whitelist of permission object types that plugins are allowed to view.
    /// Only these permission types will be sent to plugin iframes.
    /// Includes BAM (Business Activity Monitor) and open alarms access.
    /// </summary>
    public static readonly HashSet<PermissionObjectTypes> AllowedPluginPermissions = new HashSet<PermissionObjectTypes>
    {
      // Logs permissions
      PermissionObjectTypes.Logs_View,
      PermissionObjectTypes.Logs_LogView_View,
      PermissionObjectTypes.Logs_LogView_View_Object,
      PermissionObjectTypes.Logs_Indexes_View,
      PermissionObjectTypes.Logs_Open_Alarms_View,
      PermissionObjectTypes.Logs_Message_View,

      // BAM (Business Activity Monitor) permissions
      PermissionObjectTypes.BAM_View,
      PermissionObjectTypes.BAM_Domain_View,
      PermissionObjectTypes.BAM_Domain_View_Object,
      PermissionObjectTypes.BAM_Webhook_View,
      PermissionObjectTypes.BAM_Webhook_Create,
      PermissionObjectTypes.BAM_Webhook_Update,
      PermissionObjectTypes.BAM_Webhook_Delete,

      // Repository permissions
      PermissionObjectTypes.Repository_View,
      PermissionObjectTypes.Repository_Overview_View,
      PermissionObjectTypes.Repository_Integrations_View,
      PermissionObjectTypes.Repository_Integrations_View_Object,
      PermissionObjectTypes.Repository_Categories_View,
      PermissionObjectTypes.Repository_Systems_View,
      PermissionObjectTypes.Repository_Systems_View_Object,
      PermissionObjectTypes.Repository_CustomFields_View,
      PermissionObjectTypes.Repository_Services_View,
      PermissionObjectTypes.Repository_Services_View_Object,
      PermissionObjectTypes.Repository_CustomMetaData_View,
      PermissionObjectTypes.Repository_Contracts_View,
      PermissionObjectTypes.Repository_Contracts_View_Object,
      PermissionObjectTypes.Repository_Articles_View,
      PermissionObjectTypes.Repository_MessageTypes_View,
      PermissionObjectTypes.Repository_MessageTypes_View_Object,
      PermissionObjectTypes.Repository_ArticleTags_View,
      PermissionObjectTypes.Repository_EndPoints_View,
      PermissionObjectTypes.Repository_EndPoints_View_Object,
      PermissionObjectTypes.Repository_EndPointTypes_View,
      PermissionObjectTypes.Repository_Resources_View,
      PermissionObjectTypes.Repository_Resources_View_Object,
      PermissionObjectTypes.Repository_EndPointDirections_View,
      PermissionObjectTypes.Repository_Applications_View,
      PermissionObjectTypes.Repository_Applications_View_Object,
      PermissionObjectTypes.Repository_CustomFieldTypes_View,
      PermissionObjectTypes.Repository_Domains_View,
      PermissionObjectTypes.Repository_Domains_View_Object,
      PermissionObjectTypes.Repository_C4ComponentTypes_View,
      PermissionObjectTypes.Repository_C4Diagrams_View,
      PermissionObjectTypes.Repository_C4Diagrams_View_Object,
      PermissionObjectTypes.Repository_Stylesheets_View,
      PermissionObjectTypes.Repository_BPMs_View,
      PermissionObjectTypes.Repository_BPMs_View_Object,
      PermissionObjectTypes.Repository_ExternalInstances_View,
      PermissionObjectTypes.Repository_Processes_View,
      PermissionObjectTypes.Repository_Processes_View_Object,
    };

    /// <summary>
    /// Filters a list of permissions to only include those allowed for plugin contexts.
    /// </summary>
    /// <param name="originalPermissions">The original list of permissions.</param>
    /// <returns>A filtered list containing only allowed permissions.</returns>
    public static List<Permission> FilterPermissionsForPluginContext(List<Permission> originalPermissions)
    {
      if (originalPermissions == null)
      {
        return new List<Permission>();
      }

      var filteredPermissions = new List<Permission>();

      foreach (var permission in originalPermissions)
      {
        if (AllowedPluginPermissions.Contains(permission.ObjectType))
        {
          // Create a minimal permission object with only essential fields
          var filteredPermission = new Permission
          {
            ObjectType = permission.ObjectType,
            ObjectId = permission.ObjectId,
            Permitted = permission.Permitted
          };

          filteredPermissions.Add(filteredPermission);
        }
      }

      return filteredPermissions;
    }

    /// <summary>
    /// Creates a minimal user object for plugin iframe context.
    /// Only includes essential fields and filters permissions.
    /// </summary>
    /// <param name="currentUser">The current user from HttpContext.</param>
    /// <returns>A minimal user object safe for plugin iframe transmission.</returns>
    public static Model.Config.User FilterUserForPluginContext(Model.Config.User currentUser)
    {
      if (currentUser == null)
      {
        throw new ArgumentNullException(nameof(currentUser));
      }

      // Create a minimal user object with only essential fields
      var pluginUser = new Model.Config.User
      {
        UserId = currentUser.UserId,
        Domain = currentUser.Domain,
        Name = currentUser.Name,
        CacheKey = currentUser.CacheKey,
        IsDeleted = currentUser.IsDeleted,
        Roles = [],
        IsIframeUser = true
      };

      // Filter roles to only include necessary fields and filtered permissions
      if (currentUser.Roles != null)
      {
        foreach (var originalRole in currentUser.Roles)
        {
          var filteredRole = new Role
          {
            RoleId = originalRole.RoleId == 0 ? -1 : originalRole.RoleId,
            Name = originalRole.Name,
            Description = originalRole.Description,
            IsDeleted = originalRole.IsDeleted,
            IsActive = originalRole.IsActive
          };

          // Filter permissions for this role
          if (originalRole.Permissions != null)
          {
            filteredRole.Permissions = FilterPermissionsForPluginContext(originalRole.Permissions);
          }

          pluginUser.Roles.Add(filteredRole);
        }
      }

      return pluginUser;
    }

    /// <summary>
    /// Checks if a request should be treated as coming from a plugin iframe.
    /// </summary>
    /// <param name="httpContext">The HTTP context.</param>
    /// <returns>True if the request has the plugin iframe header.</returns>
    public static bool IsRequestFromPluginIframe(Microsoft.AspNetCore.Http.HttpContext httpContext)
    {
      if (httpContext == null)
      {
        return false;
      }

      // Check for the custom header
      if (httpContext.Request.Headers.TryGetValue(IsIframeHeader, out var headerValues))
      {
        // Header exists - that's enough to mark the request as coming from plugin iframe
        return true;
      }

      return false;
    }

    /// <summary>
    /// Checks if the request has a Referer header (indicating it came from iframe navigation).
    /// </summary>
    /// <param name="httpContext">The HTTP context.</param>
    /// <returns>True if the request has a Referer header.</returns>
    public static bool HasRefererHeader(Microsoft.AspNetCore.Http.HttpContext httpContext)
    {
      if (httpContext == null)
      {
        return false;
      }

      // Check for Referer header presence
      return !string.IsNullOrEmpty(httpContext.Request.Headers["Referer"].ToString());
    }
  }
}
