/*
 * Decides whether a user may view or edit a MapType, or show it in a map, and filters a list of
 * map types down to those that are both visible and licensed. The three public checks all funnel
 * into IsPermitted, which goes through its rules in order. It refuses NotSet, allows the one
 * no-permission case, then requires any matching object type from the table for that kind, then
 * falls back to the administrator flag for the types RequiresAdministrator lists, and refuses
 * everything else. Licensing is checked separately, through IsLicensed, against a set of feature
 * names.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Permissions;

public static class MapTypePermissions
{
    /// <summary>
    /// For example, View on Resource needs MonitorViews, while View on ArticleTag finds no table
    /// entry and no administrator fallback, so it returns false.
    /// </summary>
    public static bool CanView(MapType mapType, List<Permission>? permissions, bool isAdministrator)
    {
        return IsPermitted(mapType, permissions, isAdministrator, PermissionKind.View);
    }

    /// <summary>
    /// For example, Edit on Resource has no table entry and falls back to the administrator flag,
    /// while Edit on Integration needs Repository_Integration_Modify.
    /// </summary>
    public static bool CanEdit(MapType mapType, List<Permission>? permissions, bool isAdministrator)
    {
        return IsPermitted(mapType, permissions, isAdministrator, PermissionKind.Edit);
    }

    public static bool CanBeVisibleInMap(MapType mapType, List<Permission>? permissions, bool isAdministrator)
    {
        return IsPermitted(mapType, permissions, isAdministrator, PermissionKind.VisibleInMap);
    }

    /// <summary>
    /// Returns an empty list for null input. Skips NotSet and repeats, and keeps the remaining
    /// types in input order when they pass both the visibility and licence checks. For example,
    /// [ComponentType, NotSet, ComponentType, BPM] with no Repository_BPMs permission gives
    /// [ComponentType]: ComponentType needs neither permission nor licence, and BPM fails on
    /// permission.
    /// </summary>
    public static List<MapType> FilterVisibleInMap(IEnumerable<MapType>? mapTypes, List<Permission>? permissions, bool isAdministrator, ISet<string>? licensedFeatures)
    {
        if (mapTypes == null)
            return [];

        List<MapType> result = [];
        HashSet<MapType> uniqueMapTypes = [];

        foreach (var mapType in mapTypes)
        {
            // HashSet.Add returns false for a type already seen, so a duplicate is dropped before
            // any permission work.
            if (mapType == MapType.NotSet || !uniqueMapTypes.Add(mapType))
                continue;

            if (CanBeVisibleInMap(mapType, permissions, isAdministrator) && IsLicensed(mapType, licensedFeatures))
                result.Add(mapType);
        }

        return result;
    }

    /// <summary>
    /// Matching uses whatever comparer the supplied set was built with.
    /// </summary>
    public static bool IsLicensed(MapType mapType, ISet<string>? licensedFeatures)
    {
        var requiresLicence = RequiresLicence(mapType);
        
        // If licence is not needed, return TRUE.
        if (requiresLicence == null)
            return true;

        // A type that needs a licence is refused when no feature set is supplied.
        if (licensedFeatures == null)
            return false;

        return licensedFeatures.Contains(requiresLicence);
    }

    /// <summary>
    /// BPM and BPMDataTransform need the "BPM" feature; Map, MapTypeStencil and MapTypeChart need
    /// "Mapify"; all others need none.
    /// </summary>
    private static string? RequiresLicence(MapType mapType)
    {
        return mapType switch
        {
            MapType.BPM or
                MapType.BPMDataTransform
                => "BPM",

            MapType.Map or
                MapType.MapTypeStencil or
                MapType.MapTypeChart
                => "Mapify",
            
            _ => null
        };
    }

    /// <summary>
    /// isAdministrator is consulted only when the table gives no entries. For example, VisibleInMap
    /// on MonitorAgent lists MonitorViews, so the result depends on that permission alone, even
    /// though RequiresAdministrator also lists MonitorAgent.
    /// </summary>
    private static bool IsPermitted(MapType mapType, List<Permission>? permissions, bool isAdministrator, PermissionKind permissionKind)
    {
        if (mapType == MapType.NotSet)
            return false;

        // ComponentType in VisibleInMap is the only combination that passes without any
        // permission.
        if (RequiresNoPermission(mapType, permissionKind))
            return true;

        var requiredPermissions = permissionKind switch
        {
            PermissionKind.View => GetViewPermissions(mapType),
            PermissionKind.Edit => GetEditPermissions(mapType),
            PermissionKind.VisibleInMap => GetVisibleInMapPermissions(mapType),
            _ => []
        };

        // Any one of the listed object types is enough, as HasAnyPermission stops at the first
        // match.
        if (requiredPermissions.Length > 0)
            return HasAnyPermission(permissions, requiredPermissions);

        // View never reaches a true result here, since RequiresAdministrator returns false for
        // that kind.
        if (RequiresAdministrator(mapType, permissionKind))
            return isAdministrator;

        return false;
    }

    private static bool HasAnyPermission(List<Permission>? permissions, params PermissionObjectTypes[] permissionObjectTypes)
    {
        foreach (var permissionObjectType in permissionObjectTypes)
        {
            // A null permission list is replaced by an empty one before each check.
            if (Permission.IsPermitted(permissions ?? [], permissionObjectType))
                return true;
        }

        return false;
    }

    private static bool RequiresNoPermission(MapType mapType, PermissionKind permissionKind)
    {
        return permissionKind == PermissionKind.VisibleInMap && mapType == MapType.ComponentType;
    }

    /// <summary>
    /// Edit falls back to the administrator flag for monitor, log, display, role and time-interval
    /// types, which GetEditPermissions does not cover. For VisibleInMap it lists several types that
    /// its own table already covers, so the flag decides only Resource-free cases such as Role,
    /// TimeInterval or UserNotification.
    /// </summary>
    private static bool RequiresAdministrator(MapType mapType, PermissionKind permissionKind)
    {
        return permissionKind switch
        {
            PermissionKind.Edit => mapType is
                MapType.ArticleTag or
                MapType.ComponentType or
                MapType.Resource or
                MapType.MonitorView or
                MapType.MonitorAgent or
                MapType.Application or
                MapType.Category or
                MapType.Alarm or
                MapType.LogView or
                MapType.LogAgent or
                MapType.SearchField or
                MapType.SearchFieldExpression or
                MapType.LogStatusCode or
                MapType.DisplayFieldConfiguration or
                MapType.DisplayField or
                MapType.Stylesheet or
                MapType.Role or
                MapType.UserNotification or
                MapType.TimeIntervalConfiguration or
                MapType.TimeInterval,
            PermissionKind.VisibleInMap => mapType is
                MapType.ArticleTag or
                MapType.MonitorAgent or
                MapType.Application or
                MapType.Category or
                MapType.Alarm or
                MapType.LogAgent or
                MapType.SearchField or
                MapType.SearchFieldExpression or
                MapType.LogStatusCode or
                MapType.DisplayFieldConfiguration or
                MapType.DisplayField or
                MapType.Stylesheet or
                MapType.Role or
                MapType.UserNotification or
                MapType.TimeIntervalConfiguration or
                MapType.TimeInterval,
            _ => false
        };
    }

    /// <summary>
    /// Some map types share an object type: TransportContract uses Repository_Contracts, C4Diagram
    /// uses Repository_C4DiagramSets, and Resource uses MonitorViews.
    /// </summary>
    private static PermissionObjectTypes[] GetViewPermissions(MapType mapType)
    {
        return mapType switch
        {
            MapType.Integration => [PermissionObjectTypes.Repository_Integrations],
            MapType.System => [PermissionObjectTypes.Repository_Systems],
            MapType.Service => [PermissionObjectTypes.Repository_Services],
            MapType.Contract => [PermissionObjectTypes.Repository_Contracts],
            MapType.TransportContract => [PermissionObjectTypes.Repository_Contracts],
            MapType.MessageType => [PermissionObjectTypes.Repository_MessageTypes],
            MapType.EndPoint => [PermissionObjectTypes.Repository_EndPoints],
            MapType.BPM => [PermissionObjectTypes.Repository_BPMs],
            MapType.Domain => [PermissionObjectTypes.Repository_Domains],
            MapType.CustomMetaData => [PermissionObjectTypes.Repository_CustomMetaDatas],
            MapType.Article => [PermissionObjectTypes.Repository_Articles],
            MapType.C4DiagramSet => [PermissionObjectTypes.Repository_C4DiagramSets],
            MapType.C4Diagram => [PermissionObjectTypes.Repository_C4DiagramSets],
            MapType.Resource => [PermissionObjectTypes.MonitorViews],
            MapType.MonitorView => [PermissionObjectTypes.MonitorViews],
            MapType.LogView => [PermissionObjectTypes.LogViews],
            _ => []
        };
    }

    /// <summary>
    /// Only repository-style types appear here, so Edit on any other type relies on
    /// RequiresAdministrator or is refused.
    /// </summary>
    private static PermissionObjectTypes[] GetEditPermissions(MapType mapType)
    {
        return mapType switch
        {
            MapType.Integration => [PermissionObjectTypes.Repository_Integration_Modify],
            MapType.System => [PermissionObjectTypes.Repository_System_Modify],
            MapType.Service => [PermissionObjectTypes.Repository_Service_Modify],
            MapType.Contract => [PermissionObjectTypes.Repository_Contract_Modify],
            MapType.TransportContract => [PermissionObjectTypes.Repository_Contract_Modify],
            MapType.MessageType => [PermissionObjectTypes.Repository_MessageType_Modify],
            MapType.EndPoint => [PermissionObjectTypes.Repository_EndPoint_Modify],
            MapType.BPM => [PermissionObjectTypes.Repository_BPM_Modify],
            MapType.Domain => [PermissionObjectTypes.Repository_Domain_Modify],
            MapType.CustomMetaData => [PermissionObjectTypes.Repository_CustomMetaData_Modify],
            MapType.Article => [PermissionObjectTypes.Repository_Article_Modify],
            MapType.C4DiagramSet => [PermissionObjectTypes.Repository_C4DiagramSet_Modify],
            MapType.C4Diagram => [PermissionObjectTypes.Repository_C4DiagramSet_Modify],
            _ => []
        };
    }

    /// <summary>
    /// ArticleTag accepts any of three object types. Types not listed fall back to the View table;
    /// for example, VisibleInMap on Integration needs Repository_Integrations.
    /// </summary>
    private static PermissionObjectTypes[] GetVisibleInMapPermissions(MapType mapType)
    {
        return mapType switch
        {
            MapType.MonitorAgent => [PermissionObjectTypes.MonitorViews],
            MapType.Application => [PermissionObjectTypes.MonitorViews],
            MapType.Category => [PermissionObjectTypes.MonitorViews],
            MapType.TransportContract => [PermissionObjectTypes.Repository_Contracts],
            MapType.LogAgent => [PermissionObjectTypes.LogViews],
            MapType.SearchField => [PermissionObjectTypes.LogViews],
            MapType.SearchFieldExpression => [PermissionObjectTypes.LogViews],
            MapType.LogStatusCode => [PermissionObjectTypes.LogViews],
            MapType.DisplayField => [PermissionObjectTypes.LogViews],
            MapType.ArticleTag => [PermissionObjectTypes.Repository_Articles, PermissionObjectTypes.MonitorViews, PermissionObjectTypes.LogViews],
            MapType.Stylesheet => [PermissionObjectTypes.LogViews],
            _ => GetViewPermissions(mapType)
        };
    }

    /// <summary>
    /// Selects which permission table and administrator list IsPermitted uses.
    /// </summary>
    private enum PermissionKind
    {
        View,
        Edit,
        VisibleInMap
    }
}
