/*
 * Builds per-user lists of permission flags from the user's roles, attaches display data to the
 * log-view and monitor-view entries of permission trees, and creates default view roles from a
 * system parameter. The two "active permissions" methods each query PermissionManager once for the
 * user's role ids and a set of object types, then emit one Permission per type. The repository
 * variant expands each type's children through enum attributes and requires every master-access
 * type, recursively, to be permitted too. The static type sets are shared by all instances, and
 * PermissionBaseGlobal is built from them when an instance is created.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using static Gallerel.Libraries.Common.Generic.Enums;

namespace Gallerel.Libraries.Authorization.Services;
public class PermissionsService
{
    private readonly PermissionManager _permissionManager;
    private readonly GetDataService _getDataService;
    private readonly LogViewManager _logViewManager;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly RoleManager _roleManager;

    private readonly ILogger<PermissionsService> _logger;

    /// <summary>
    /// Base repository types followed by the global ones, with duplicates removed by Union. Built
    /// per instance from the static sets, which are already initialized by then.
    /// </summary>
    private readonly List<PermissionObjectTypes> PermissionBaseGlobal = (from p in PermissionsBaseRepository.Union(PermissionsGlobalRepository) select p).ToList();

    /// <summary>
    /// Single-type sets, unioned into the list that GetCurrentUserActivePermissions evaluates.
    /// </summary>
    private static HashSet<PermissionObjectTypes> PermissionsBaseLog = new HashSet<PermissionObjectTypes>() { PermissionObjectTypes.AccessAllMessageViews };
    private static HashSet<PermissionObjectTypes> PermissionsBaseMonitor = new HashSet<PermissionObjectTypes>() { PermissionObjectTypes.AccessAllMonitorViews };

    /// <summary>
    /// Types queried directly for the user. They also seed the child expansion in
    /// GetCurrentUserActiveRepositoryPermissions.
    /// </summary>
    private static HashSet<PermissionObjectTypes> PermissionsBaseRepository = new HashSet<PermissionObjectTypes>() {
            PermissionObjectTypes.AccessApplications,
			PermissionObjectTypes.AccessBizTalk,
			PermissionObjectTypes.AccessArtifacts,
			PermissionObjectTypes.AccessBusinessApplication,
			PermissionObjectTypes.AccessBusinessProcessArea,
			PermissionObjectTypes.AccessBusinessProcessStep,
			PermissionObjectTypes.AccessApplicationGroups,
			PermissionObjectTypes.AccessGrantedHolidays,
			PermissionObjectTypes.AccessLogin,
			PermissionObjectTypes.AccessOrganisations,
			PermissionObjectTypes.AccessRoles,
			PermissionObjectTypes.AccessSchedule,
			PermissionObjectTypes.AccessSystemParameters,
			PermissionObjectTypes.AccessTags,
			PermissionObjectTypes.AccessUsers
			};
    /// <summary>
    /// These types are queried and can satisfy master-access checks, but
    /// GetCurrentUserActiveRepositoryPermissions removes them from its own result.
    /// </summary>
    private static HashSet<PermissionObjectTypes> PermissionsGlobalRepository = new HashSet<PermissionObjectTypes>() {
            PermissionObjectTypes.AccessAllBizTalk,
            PermissionObjectTypes.AccessAllArtifacts,
            PermissionObjectTypes.AccessAllBusinessApplications,
            PermissionObjectTypes.AccessAllBusinessProcessAreas,
            PermissionObjectTypes.AccessAllBusinessProcessSteps,
            PermissionObjectTypes.AccessAllApplicationGroups,
            PermissionObjectTypes.AccessAllGrantedHolidays,
            PermissionObjectTypes.AccessAllLogins,
            PermissionObjectTypes.AccessAllOrganisations,
            PermissionObjectTypes.AccessAllRoles,
            PermissionObjectTypes.AccessAllSchedules,
            PermissionObjectTypes.AccessAllSystemParameters,
            PermissionObjectTypes.AccessAllTags
            };


    public PermissionsService(ILogger<PermissionsService> logger, GetDataService getDataService, PermissionManager permissionManager, LogViewManager logViewManager, MonitorViewManager monitorViewManager, SystemParameterManager systemParameterManager, RoleManager roleManager)
    {

        _permissionManager = permissionManager;
        _getDataService = getDataService;
        _logViewManager = logViewManager;
        _monitorViewManager = monitorViewManager;
        _systemParameterManager = systemParameterManager;
        _roleManager = roleManager;

        _logger = logger;
    }

    /// <summary>
    /// Returns the shared static set itself, not a copy, so a caller that changes it changes it for
    /// every instance.
    /// </summary>
    public HashSet<PermissionObjectTypes> GetPermissionsGlobalRepository() => PermissionsGlobalRepository;

    public HashSet<PermissionObjectTypes> GetPermissionsBaseRepository() => PermissionsBaseRepository;

    public virtual List<Permission> GetCurrentUserActivePermissions(User currentUser)
    {
        if (currentUser == null)
            return new List<Permission>();

        // Union keeps first-seen order: the log type, the monitor type, then the 15 repository
        // types, 17 entries in all.
        var objectTypes = (from p in PermissionsBaseLog.Union(PermissionsBaseMonitor).Union(PermissionsBaseRepository) select p).ToList();

        return ActivePermissions(currentUser, objectTypes);

    }

    /// <summary>
    /// Fetches the role permissions for all requested types in one call, then emits one entry per
    /// requested type in request order. Each Permitted flag comes from Permission.IsPermitted over
    /// that fetched list.
    /// </summary>
    private List<Permission> ActivePermissions(User currentUser, List<PermissionObjectTypes> objectTypes)
    {
        // GetUniqueItemIds passes each role id once, so a role listed twice is not queried twice.
        var all = _permissionManager.GetByRolesAndObjectTypes(currentUser.Roles.GetUniqueItemIds(), objectTypes);

        var res = new List<Permission>();

        foreach (var obj in objectTypes)
        {
            res.Add(new Permission() { ObjectType = obj, Permitted = Permission.IsPermitted(all, obj) });
        }

        return res;
    }

    public List<Permission> GetCurrentUserActiveRepositoryPermissions(User currentUser)
    {
        if (currentUser == null)
            return new List<Permission>();

        var objectTypes = new List<PermissionObjectTypes>();

        // Each base and global type contributes the child types named in its PermissionChildren
        // attribute. Types without the attribute contribute nothing.
        foreach (PermissionObjectTypes permissionObjectType in this.PermissionBaseGlobal)
        {
            objectTypes.AddRange(GetChildPermissions(permissionObjectType));
        }

        // The query covers only the base and global types, not the expanded children, so each
        // child is judged against this same list.
        var all = _permissionManager.GetByRolesAndObjectTypes(currentUser.Roles.GetUniqueItemIds(), this.PermissionBaseGlobal);

        var res = new List<Permission>();

        // Union drops children shared by several parents, and Except then removes every global
        // type. Example: if a base type lists child C and a global type also lists C, C appears
        // once, and neither global type appears in the result.
        var objectTypesTotal = this.PermissionBaseGlobal.Union(objectTypes).Except(PermissionsGlobalRepository);

        foreach (var objType in objectTypesTotal)
        {
            // A type counts as permitted only when it and, recursively, each of its master-access
            // types are permitted in the fetched list.
            res.Add(new Permission() { ObjectType = objType, Permitted = IsPermittedRecursivly(objType, all) });
        }

        return res;
    }

    /// <summary>
    /// Returns a fresh list, so callers may change it. A missing attribute or an empty child array
    /// gives an empty list.
    /// </summary>
    public List<PermissionObjectTypes> GetChildPermissions(PermissionObjectTypes permissionObjectType)
    {
        var val = permissionObjectType.GetAttributeOfType<PermissionChildren>();

        if (val != null && val.ChildrenObjectTypes.Length > 0)
        {
            return val.ChildrenObjectTypes.ToList();
        }
        else
            return new List<PermissionObjectTypes>();
    }
    /// <summary>
    /// Fails fast on the first type that is not permitted. Example: if A's
    /// PermissionMasterAccessAttribute lists B, and B's lists C, then A is true only when A, B and
    /// C are all permitted. The attribute links must form no cycle, because the recursion keeps no
    /// record of visited types.
    /// </summary>
    public bool IsPermittedRecursivly(PermissionObjectTypes objectType, List<Permission> allUserPermissions)
    {
        if (!Permission.IsPermitted(allUserPermissions, objectType))
            return false;

        var val = objectType.GetAttributeOfType<PermissionMasterAccessAttribute>();

        if (val != null && val.ForObjectTypes.Length > 0)
        {
            foreach (var permissionObjectType in val.ForObjectTypes)
            {
                if (!IsPermittedRecursivly(permissionObjectType, allUserPermissions))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same shape as GetChildPermissions, but it reads PermissionCanHaveGlobal. It returns an empty
    /// list when there is no attribute or it names no types.
    /// </summary>
    public List<PermissionObjectTypes> GetGlobalPermissions(PermissionObjectTypes permissionObjectType)
    {
        var val = permissionObjectType.GetAttributeOfType<PermissionCanHaveGlobal>();

        if (val != null && val.GlobalObjectTypes.Length > 0)
        {
            return val.GlobalObjectTypes.ToList();
        }
        else
            return new List<PermissionObjectTypes>();
    }

    /// <summary>
    /// Walks the permission tree depth first and sets Object on log-view and monitor-view entries
    /// in place; other types are only descended into. A null list is a no-op at any level. logViews
    /// and monitorViews must be non-null once an entry of either kind with an ObjectId is met.
    /// </summary>
    public void PermissionsUpdateWithObject(List<Permission> permissions, List<LogView> logViews, List<MonitorView> monitorViews)
    {
        if (permissions != null)
        {
            foreach (var p in permissions)
            {
                if (p.ObjectType == PermissionObjectTypes.AccessLog)
                {
                    if (!p.ObjectId.HasValue)
                    {
                        // The placeholder keeps the entry in the output and marks it as broken
                        // instead of leaving Object unset.
                        p.Object = CreateMissingPermissionObject(p, "LogView permission is missing ObjectId.");
                        _logger.LogWarning(
                            "Permission relation issue: Missing ObjectId for ObjectType {ObjectType}, PermissionId {PermissionId}, RoleId {RoleId}",
                            p.ObjectType,
                            p.PermissionId,
                            p.RoleId);
                        // Needed because the continue below skips the shared recursion at the end
                        // of the loop. Without this call the children of this entry would never be
                        // processed.
                        PermissionsUpdateWithObject(p.Permissions, logViews, monitorViews);
                        continue;
                    }

                    // The supplied list is checked first, so the manager is queried only for views
                    // it does not contain.
                    var lv = logViews.FirstOrDefault(lv => lv.LogViewId == p.ObjectId);

                    if (lv == null)
                    {
                        try
                        {
                            // A failed load is logged and leaves lv null. The entry then falls
                            // through to the placeholder branch below, which logs a second
                            // warning.
                            lv = _logViewManager.GetById(p.ObjectId.Value);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(
                                ex,
                                "Permission relation issue: Failed loading LogView {ObjectId} for PermissionId {PermissionId}, RoleId {RoleId}. Contact Gallerel support to run: Script_ReportAndDeleteOrphanedMessageViewPermissions script to clean this up",
                                p.ObjectId.Value,
                                p.PermissionId,
                                p.RoleId);
                        }
                    }

                    if (lv != null)
                    {
                        // Exposes only id, name, description and deleted flag. Deleted views are
                        // still attached, with IsDeleted carrying that state.
                        p.Object = new
                        {
                            lv.LogViewId,
                            lv.Name,
                            lv.Description,
                            lv.IsDeleted
                        };
                    }
                    else
                    {
                        p.Object = CreateMissingPermissionObject(p, "Referenced LogView was not found.");
                        _logger.LogWarning(
                            "Permission relation issue: Dangling LogView reference for ObjectId {ObjectId}, PermissionId {PermissionId}, RoleId {RoleId}. Contact Gallerel support to run: Script_ReportAndDeleteOrphanedMessageViewPermissions script to clean this up",
                            p.ObjectId.Value,
                            p.PermissionId,
                            p.RoleId);
                    }

                }
                else if (p.ObjectType == PermissionObjectTypes.AccessMonitor)
                {
                    if (!p.ObjectId.HasValue)
                    {
                        // Same handling as the log-view branch: placeholder, warning, and a direct
                        // recursion into the children before continue skips the one at the end of
                        // the loop.
                        p.Object = CreateMissingPermissionObject(p, "MonitorView permission is missing ObjectId.");
                        _logger.LogWarning(
                            "Permission relation issue: Missing ObjectId for ObjectType {ObjectType}, PermissionId {PermissionId}, RoleId {RoleId}. Contact Gallerel support to run: Script_ReportAndDeleteOrphanedMessageViewPermissions script to clean this up",
                            p.ObjectType,
                            p.PermissionId,
                            p.RoleId);
                        PermissionsUpdateWithObject(p.Permissions, logViews, monitorViews);
                        continue;
                    }

                    // The supplied monitor views are checked first, and the manager is queried
                    // only when the id is not among them.
                    var mv = monitorViews.FirstOrDefault(mv => mv.MonitorViewId == p.ObjectId);

                    if (mv == null)
                    {
                        try
                        {
                            // If this throws, mv stays null, so the dangling-reference placeholder
                            // is used and two warnings are logged for the entry.
                            mv = _monitorViewManager.GetById(p.ObjectId.Value);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(
                                ex,
                                "Permission relation issue: Failed loading MonitorView {ObjectId} for PermissionId {PermissionId}, RoleId {RoleId}. Contact Gallerel support to run: Script_ReportAndDeleteOrphanedMessageViewPermissions script to clean this up",
                                p.ObjectId.Value,
                                p.PermissionId,
                                p.RoleId);
                        }
                    }

                    if (mv != null)
                    {
                        p.Object = new
                        {
                            mv.MonitorViewId,
                            mv.Name,
                            mv.Description,
                            mv.IsDeleted
                        };
                    }
                    else
                    {
                        p.Object = CreateMissingPermissionObject(p, "Referenced MonitorView was not found.");
                        _logger.LogWarning(
                            "Permission relation issue: Dangling MonitorView reference for ObjectId {ObjectId}, PermissionId {PermissionId}, RoleId {RoleId}. Contact Gallerel support to run: Script_ReportAndDeleteOrphanedMessageViewPermissions script to clean this up",
                            p.ObjectId.Value,
                            p.PermissionId,
                            p.RoleId);
                    }
                }

                // Reached for every entry that did not continue above, including types other than
                // log and monitor views.
                PermissionsUpdateWithObject(p.Permissions, logViews, monitorViews);
            }
        }
    }

    /// <summary>
    /// MissingReference set to true lets consumers tell this placeholder apart from a resolved view
    /// projection. ObjectType is stored as the enum name.
    /// </summary>
    private static object CreateMissingPermissionObject(Permission permission, string message)
    {
        return new
        {
            MissingReference = true,
            permission.PermissionId,
            permission.RoleId,
            ObjectType = permission.ObjectType.ToString(),
            ObjectId = permission.ObjectId,
            Message = message
        };
    }

    /// <summary>
    /// Without permType it returns just the named roles. With it, each role's Permissions is
    /// replaced by one permitted entry of that type plus its fixed child entries.
    /// </summary>
    public List<Role> GetDefaultRolesInViews(PermissionObjectTypes? permType = null)
    {
        // The parameter value holds role names separated by ';', for example "A;B" yields the
        // names A and B. A trailing ';' yields an empty name that is looked up like any other.
        var roles = _systemParameterManager.GetByKey(SystemParameterKeys.DefaultRolesInViews).Value.Split(';');

        var res = new List<Role>();

        foreach (var role in roles)
        {
            // Names that resolve to no role are skipped silently, so the result can hold fewer
            // roles than names.
            var r = _roleManager.GetByName(role);

            if (r != null)
            {
                // Replaces the user collection with an empty one, so the returned roles carry no
                // members.
                r.Users = new System.Collections.ObjectModel.Collection<Gallerel.Libraries.Model.Config.User>();
                res.Add(r);
            }
        }

        if (permType.HasValue)
        {
            foreach (var r in res)
            {
                // Assumes each resolved role has a RoleId. A role without one throws here.
                var roleId = r.RoleId.Value;

                r.Permissions = new List<Gallerel.Libraries.Model.Config.Permission>() {
                        new Gallerel.Libraries.Model.Config.Permission(){ ObjectType = permType.Value, Permitted = true, RoleId = roleId, Permissions = new List<Gallerel.Libraries.Model.Config.Permission>() }
                };

                // The root entry gets permitted child entries fixed per type: three for monitor
                // views and one each for log views and resending.
                if (permType == PermissionObjectTypes.AccessMonitor)
                {
                    r.Permissions[0].Permissions.AddRange(
                        new List<Permission>()
                        {
                            new Permission(){ ObjectType = PermissionObjectTypes.AccessFavorite2, Permitted = true, RoleId = roleId},
                            new Permission(){ ObjectType = PermissionObjectTypes.DisplayMonitorStatistics, Permitted = true, RoleId = roleId},
                            new Permission(){ ObjectType = PermissionObjectTypes.RunReports, Permitted = true, RoleId = roleId}
                        });
                }
                else if (permType == PermissionObjectTypes.AccessLog)
                {
                    r.Permissions[0].Permissions.AddRange(
                        new List<Permission>()
                        {
                            new Permission(){ ObjectType = PermissionObjectTypes.AccessFavorite1, Permitted = true, RoleId = roleId}
                        });

                }
                else if (permType == PermissionObjectTypes.ResendMessage)
                {
                    r.Permissions[0].Permissions.AddRange(
                        new List<Permission>()
                        {
                            new Permission(){ ObjectType = PermissionObjectTypes.DisplayMessageResendOptions, Permitted = true, RoleId = roleId}
                        });

                }
                else
                    throw new Exception("Unsupported permType in GetDefaultRolesInViews");
            }
        }

        return res;
    }

}
