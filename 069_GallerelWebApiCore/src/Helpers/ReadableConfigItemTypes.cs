/*
 * Computes the configuration item types a caller may see. Each type is gated on a licensed product
 * part, a READ permission check, administrator status or a combination of these. For builds the
 * base list. ForTagUses and ForSearch call For, then drop the monitor views type for
 * non-administrators without MonitorView permission and append the custom field and map definition
 * types. ForSearch also adds folder items for administrators. Every call builds a new list, so
 * callers may change the result freely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// Which configuration item types a caller should query based on its read permissions
/// and the licensed product parts.
/// </summary>
public static class ReadableConfigItemTypes
{
  /// <summary>
  /// The item types the caller has read permission for. <paramref name="userPermissions"/> is
  /// the caller's READ permissions.
  /// </summary>
  public static List<ConfigItemTypes> For(
    List<Gallerel.Libraries.Model.Config.Permission> userPermissions,
    bool isAdministrator,
    IEnumerable<string> licensedParts,
    bool useContracts,
    bool useActiveDirectoryGroups)
  {
    // Every permission check in For goes through this local function, which closes over
    // userPermissions and asks Permission.IsPermitted about one object type.
    bool Can(PermissionObjectTypes type) => Gallerel.Libraries.Model.Config.Permission.IsPermitted(userPermissions, type);

    // A null licensedParts counts as no licensed parts, leaving only the administrator-only types
    // at the end. Duplicate part names collapse in the set.
    var licensed = new HashSet<string>(licensedParts ?? Array.Empty<string>());
    var permitted = new List<ConfigItemTypes>();

    // Everything in this block needs the "Repository" part. Without it, no send port, adapter,
    // API, organization or mapping type is returned, whatever the permissions.
    if (licensed.Contains("Repository"))
    {
      if (Can(PermissionObjectTypes.SendPort))
      {
        permitted.Add(ConfigItemTypes.SendPort);
      }

      if (Can(PermissionObjectTypes.SendPortGroup))
      {
        permitted.Add(ConfigItemTypes.SendPortGroup);
      }

      if (Can(PermissionObjectTypes.ReceiveLocation))
      {
        permitted.Add(ConfigItemTypes.ReceiveLocation);
      }

      // Contracts need both the useContracts flag and the Contract permission.
      if (useContracts && Can(PermissionObjectTypes.Contract))
      {
        permitted.Add(ConfigItemTypes.Contract);
      }

      if (Can(PermissionObjectTypes.Adapter))
      {
        permitted.Add(ConfigItemTypes.Adapter);
      }

      if (Can(PermissionObjectTypes.Resource))
      {
        permitted.Add(ConfigItemTypes.Resource);
      }

      // One API permission grants three types: the API itself, its operations and their methods.
      if (Can(PermissionObjectTypes.API))
      {
        permitted.Add(ConfigItemTypes.API);
        permitted.Add(ConfigItemTypes.API_Operation);
        permitted.Add(ConfigItemTypes.API_Operation_Method);
      }

      if (Can(PermissionObjectTypes.Organization))
      {
        permitted.Add(ConfigItemTypes.Organization);
      }

      // Because this check sits inside the Repository block, mapping types need both "Repository"
      // and "Mapify" licensed, plus the Mapping permission.
      if (licensed.Contains("Mapify") && Can(PermissionObjectTypes.Mapping))
      {
        permitted.Add(ConfigItemTypes.Mapping);
        permitted.Add(ConfigItemTypes.Transform);
        permitted.Add(ConfigItemTypes.TransformDesignTime);
      }
    }

    if (licensed.Contains("Log"))
    {
      if (Can(PermissionObjectTypes.Endpoint))
      {
        permitted.Add(ConfigItemTypes.EndpointsLogs);
      }

      // Agent and system logs ignore permissions and depend only on administrator status, but
      // still need the "Log" part.
      if (isAdministrator)
      {
        permitted.Add(ConfigItemTypes.AgentsLogs);
        permitted.Add(ConfigItemTypes.SystemLogs);
      }
    }

    // Whenever "Monitor" is licensed, Monitor_Views is added for every caller without a permission
    // check. For keeps it that way, and only ForTagUses and ForSearch remove it again.
    if (licensed.Contains("Monitor"))
    {
      if (Can(PermissionObjectTypes.MonitorView))
      {
        permitted.Add(ConfigItemTypes.ConsumingApplications);
      }

      if (isAdministrator)
      {
        permitted.Add(ConfigItemTypes.ConsumingApplicationsOnPremise);
        permitted.Add(ConfigItemTypes.Contacts);
        permitted.Add(ConfigItemTypes.Hosts);
      }

      // Own part, not monitor admin.
      permitted.Add(ConfigItemTypes.Monitor_Views);
    }

    if (licensed.Contains("BPM") &&
        Can(PermissionObjectTypes.UserTask))
    {
      permitted.Add(ConfigItemTypes.UserTask);
    }

    // Containers need at least one of the parts in ProductFeatureLicences.Domains, matched against
    // the licensed set, plus the Container permission.
    if (ProductFeatureLicences.IsAnyLicensed(
          ProductFeatureLicences.Domains,
          licensed) &&
        Can(PermissionObjectTypes.Container))
    {
      permitted.Add(ConfigItemTypes.Container);
    }

    // These types need no licensed part, only administrator status. ActiveDirectoryGroups also
    // needs useActiveDirectoryGroups.
    if (isAdministrator)
    {
      permitted.Add(ConfigItemTypes.AgentTracking);
      permitted.Add(ConfigItemTypes.LogMessagePruning);

      if (useActiveDirectoryGroups)
      {
        permitted.Add(ConfigItemTypes.ActiveDirectoryGroups);
      }

      permitted.Add(ConfigItemTypes.ArticleLink);
      permitted.Add(ConfigItemTypes.LargeStorage);
      permitted.Add(ConfigItemTypes.ServiceConnection);
    }

    return permitted;
  }

  /// <summary>
  /// The item types the tag-uses endpoint lists. Adds the permission driven custom fields
  /// definition and map kinds.
  /// </summary>
  public static List<ConfigItemTypes> ForTagUses(
    List<Gallerel.Libraries.Model.Config.Permission> userPermissions,
    bool isAdministrator,
    IEnumerable<string> licensedParts,
    bool useContracts,
    bool useActiveDirectoryGroups)
  {
    // The set is built here because AddCustomFieldsAndMaps takes a HashSet. For builds its own set
    // again from it.
    var licensed = new HashSet<string>(licensedParts ?? Array.Empty<string>());

    var permitted = For(userPermissions, isAdministrator, licensed, useContracts, useActiveDirectoryGroups);

    // The removal runs before the additions and touches only Monitor_Views, so the definition
    // types added next are never affected.
    RemoveResourcesWithoutMonitorViews(permitted, userPermissions, isAdministrator);

    AddCustomFieldsAndMaps(permitted, userPermissions, isAdministrator, licensed);

    return permitted;
  }

  /// <summary>
  /// The item types the search endpoint lists. Extends <see cref="For"/> with folders,
  /// custom fields and map definitions.
  /// </summary>
  public static List<ConfigItemTypes> ForSearch(
    List<Gallerel.Libraries.Model.Config.Permission> userPermissions,
    bool isAdministrator,
    IEnumerable<string> licensedParts,
    bool useContracts,
    bool useActiveDirectoryGroups)
  {
    var licensed = new HashSet<string>(licensedParts ?? Array.Empty<string>());

    var permitted = For(userPermissions, isAdministrator, licensed, useContracts, useActiveDirectoryGroups);

    RemoveResourcesWithoutMonitorViews(permitted, userPermissions, isAdministrator);

    AddCustomFieldsAndMaps(permitted, userPermissions, isAdministrator, licensed);

    // Folder items appear only in the search list and only for administrators.
    if (isAdministrator)
    {
      permitted.Add(ConfigItemTypes.FolderItem);
    }

    return permitted;
  }

  // Non-administrators without monitor view permission lose the monitor views type.
  private static void RemoveResourcesWithoutMonitorViews(
    List<ConfigItemTypes> permitted,
    List<Gallerel.Libraries.Model.Config.Permission> userPermissions,
    bool isAdministrator)
  {
    if (!isAdministrator &&
        !Gallerel.Libraries.Model.Config.Permission.IsPermitted(userPermissions, PermissionObjectTypes.MonitorView))
    {
      // List.Remove drops the first match only. For adds Monitor_Views at most once, so this
      // clears it fully, and it does nothing when "Monitor" is unlicensed.
      permitted.Remove(ConfigItemTypes.Monitor_Views);
    }
  }

  // Custom field definitions need the Repository license and map definitions the Mapify
  // license; administrators always get them, others need the read permission.
  private static void AddCustomFieldsAndMaps(
    List<ConfigItemTypes> permitted,
    List<Gallerel.Libraries.Model.Config.Permission> userPermissions,
    bool isAdministrator,
    HashSet<string> licensed)
  {
    if (licensed.Contains("Repository"))
    {
      if (isAdministrator ||
          Gallerel.Libraries.Model.Config.Permission.IsPermitted(
            userPermissions,
            PermissionObjectTypes.CustomField))
      {
        // There is no duplicate check here. For never adds CustomFieldsDefinition or
        // MapDefinition, so each appears at most once.
        permitted.Add(ConfigItemTypes.CustomFieldsDefinition);
      }
    }

    if (licensed.Contains("Mapify"))
    {
      if (isAdministrator ||
          Gallerel.Libraries.Model.Config.Permission.IsPermitted(
            userPermissions,
            PermissionObjectTypes.Map))
      {
        permitted.Add(ConfigItemTypes.MapDefinition);
      }
    }
  }
}
