/*
 * Decides per map type whether a caller may view it, edit it or see it on the relationship map,
 * and filters lists of map types and from-to relations to match. Every public permission check
 * goes through IsPermitted. It first looks up the permission object types mapped to the type for
 * the requested kind, and only when that mapping is empty does it fall back to an
 * administrator-only list. Map filtering also checks product licences through
 * ProductFeatureLicences, while the authentication filters look only at the sign-in mode and
 * ignore permissions. All members are static and hold no state apart from three shared licence
 * lists, so calls can be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Permissions;

public static class MapTypePermissions
{
    /// <summary>
    /// Selects which permission mapping IsPermitted consults and which administrator list it uses
    /// as the fallback.
    /// </summary>
    private enum PermissionKind
    {
        View,
        Edit,
        VisibleInMap
    }

    /// <summary>
    /// The view, edit and visible-in-map checks differ only in the PermissionKind they pass, and
    /// all three refuse MapType.None.
    /// </summary>
    public static bool CanView(MapType mapType, List<Permission> permissions, bool isAdministrator)
    {
        return IsPermitted(mapType, permissions, isAdministrator, PermissionKind.View);
    }

    public static bool CanEdit(MapType mapType, List<Permission> permissions, bool isAdministrator)
    {
        return IsPermitted(mapType, permissions, isAdministrator, PermissionKind.Edit);
    }

    public static bool CanBeVisibleInMap(MapType mapType, List<Permission> permissions, bool isAdministrator)
    {
        return IsPermitted(mapType, permissions, isAdministrator, PermissionKind.VisibleInMap);
    }

    /// <summary>
    /// CustomMetaData is permission-gated (<see cref="GetVisibleInMapPermissions"/> =
    /// Repository_CustomMetaDatas): administrators and callers who may see CustomMetaData in the
    /// map may read custom metadata.
    /// </summary>
    public static bool CanReadCustomMetaData(List<Permission> permissions, bool isAdministrator)
    {
        // The explicit administrator test is needed because CustomMetaData has a permission
        // mapping (Repository_CustomMetaDatas, reached through the view fallback), so IsPermitted
        // never looks at the administrator flag for it.
        return isAdministrator ||
               CanBeVisibleInMap(MapType.CustomMetaData, permissions, isAdministrator);
    }

    /// <summary>
    /// Whether a search with the given filter groups may run for the caller: a CustomMetaData
    /// FilterType clause, at any nesting level, is only allowed for callers who may read custom metadata.
    /// </summary>
    public static bool CanSearchWith(IEnumerable<FilterGroup> filterGroups, List<Permission> permissions, bool isAdministrator)
    {
        // Permissions are consulted only when a CustomMetaData clause exists, so null or
        // clause-free filter groups are always allowed.
        return !HasCustomMetaDataClause(filterGroups) ||
               CanReadCustomMetaData(permissions, isAdministrator);
    }

    private static bool HasCustomMetaDataClause(IEnumerable<FilterGroup>? filterGroups)
    {
        // Recurses into nested FilterGroups depth-first; a group with null Filters still has its
        // children searched, and a null child collection ends that branch.
        return filterGroups != null && filterGroups.Any(group =>
            (group.Filters != null && group.Filters.Any(filter => filter.FilterType == FilterType.CustomMetaData)) ||
            HasCustomMetaDataClause(group.FilterGroups));
    }

    /// <summary>
    /// Filters a list of map types down to those the caller is allowed to see in the map.
    /// MapType.None and duplicates are skipped; map types without visible-in-map permission or
    /// whose required product licence is missing are removed.
    /// </summary>
    public static List<MapType> FilterVisibleInMap(IEnumerable<MapType> mapTypes, List<Permission> permissions, bool isAdministrator, ISet<string>? licensedFeatures)
    {
        // A null input yields a new empty list rather than an exception.
        if (mapTypes == null)
        {
            return new List<MapType>();
        }

        var visibleMapTypes = new List<MapType>();
        // Records the map types already handled, so each type appears once, in the order of its
        // first occurrence.
        var seenMapTypes = new HashSet<MapType>();

        foreach (var mapType in mapTypes)
        {
            // HashSet.Add returns false for a repeat, which skips later duplicates before any
            // permission or licence work. Example: [Tag, None, Tag, Domain] is reduced to Tag then
            // Domain, and with licensed features {"mapify"} Domain passes the licence check
            // because matching ignores case.
            if (mapType == MapType.None || !seenMapTypes.Add(mapType))
            {
                continue;
            }

            // Both conditions must hold: a ComponentType needs no permission here but still needs
            // the Mapify licence, and a null licensedFeatures set removes every type that requires
            // a licence.
            if (CanBeVisibleInMap(mapType, permissions, isAdministrator) && IsLicensed(mapType, licensedFeatures))
            {
                visibleMapTypes.Add(mapType);
            }
        }

        return visibleMapTypes;
    }

    /// <summary>
    /// Removes connections in which either endpoint is a membership type the caller may not see in the map.
    /// </summary>
    public static List<(MapType From, MapType To)> FilterRelationsVisibleInMap(IEnumerable<(MapType From, MapType To)> relations, List<Permission> permissions, bool isAdministrator)
    {
        // As in FilterVisibleInMap, a null input gives an empty list; the order of relations and
        // any duplicate relations are kept.
        if (relations == null)
        {
            return new List<(MapType From, MapType To)>();
        }

        var visibleRelations = new List<(MapType From, MapType To)>();

        foreach (var (fromMapType, toMapType) in relations)
        {
            // Only membership endpoints are tested, so a relation between two Integration types
            // passes even when the caller cannot view Integration. Membership types have no
            // visible-in-map permission mapping, so they fall to the administrator list:
            // (Integration, User) survives only for administrators.
            if (IsHiddenMembership(fromMapType, permissions, isAdministrator) ||
                IsHiddenMembership(toMapType, permissions, isAdministrator))
            {
                continue;
            }

            visibleRelations.Add((fromMapType, toMapType));
        }

        return visibleRelations;
    }

    /// <summary>
    /// Whether the map type takes part in the active authentication model configuration.
    /// </summary>
    public static bool IsUsedByAuthentication(MapType mapType, bool windowsAuthentication, bool useActiveDirectoryGroups)
    {
        // With Windows authentication, users always count, Active Directory groups count only when
        // group use is on, and policies and claims never count. Without it, users and groups never
        // count and policies and claims do. Every other type, MapType.None included, always
        // counts.
        return mapType switch
        {
            MapType.User => windowsAuthentication,
            MapType.ActiveDirectoryGroup => windowsAuthentication && useActiveDirectoryGroups,
            MapType.Policy or MapType.Claim => !windowsAuthentication,
            _ => true
        };
    }

    public static List<MapType> FilterUsedByAuthentication(IEnumerable<MapType> mapTypes, bool windowsAuthentication, bool useActiveDirectoryGroups)
    {
        var filtered = new List<MapType>();

        // Null input is treated as empty; order, duplicates and MapType.None are kept because only
        // the authentication rule is applied.
        foreach (var mapType in mapTypes ?? Array.Empty<MapType>())
        {
            if (IsUsedByAuthentication(mapType, windowsAuthentication, useActiveDirectoryGroups))
            {
                filtered.Add(mapType);
            }
        }

        return filtered;
    }

    public static List<(MapType From, MapType To)> FilterRelationsUsedByAuthentication(IEnumerable<(MapType From, MapType To)> relations, bool windowsAuthentication, bool useActiveDirectoryGroups)
    {
        var filtered = new List<(MapType From, MapType To)>();

        foreach (var relation in relations ?? Array.Empty<(MapType From, MapType To)>())
        {
            // A relation is kept only when both endpoints take part; under Windows authentication
            // (User, Policy) is dropped because Policy does not take part.
            if (IsUsedByAuthentication(relation.From, windowsAuthentication, useActiveDirectoryGroups) &&
                IsUsedByAuthentication(relation.To, windowsAuthentication, useActiveDirectoryGroups))
            {
                filtered.Add(relation);
            }
        }

        return filtered;
    }

    /// <summary>
    /// Membership types (users, Active Directory groups, policies and claims) are hidden unless
    /// the caller may see the map type in the map.
    /// </summary>
    private static bool IsHiddenMembership(MapType mapType, List<Permission> permissions, bool isAdministrator)
    {
        // The is-pattern binds before &&, so a type outside the four membership types is never
        // hidden here, whatever the permissions.
        return mapType is MapType.User or MapType.ActiveDirectoryGroup or MapType.Policy or MapType.Claim &&
               !CanBeVisibleInMap(mapType, permissions, isAdministrator);
    }

    /// <summary>
    /// Whether the licensed features include the map type's required product. Types without a
    /// licence requirement are always licensed; types that require a product are licensed when at
    /// least ONE of their alternative licences is present.
    /// </summary>
    public static bool IsLicensed(MapType mapType, ISet<string>? licensedFeatures)
    {
        var requiredLicences = RequiredLicences(mapType);

        // An empty requirement short-circuits to true, so types without a licence never depend on
        // licensedFeatures, even when it is null. Example: licensed features {"BPM"} make Domain
        // licensed (BPM or Mapify) but leave C4Diagram unlicensed (Mapify only).
        return requiredLicences.Count == 0 ||
               ProductFeatureLicences.IsAnyLicensed(requiredLicences, licensedFeatures);
    }

    /// <summary>
    /// Licence model: product-specific types require that product; everything else is part
    /// of the base Gallerel licence.
    /// </summary>
    private static IReadOnlyList<string> RequiredLicences(MapType mapType)
    {
        // Returns shared static lists; Domain uses ProductFeatureLicences.Domains, so either of
        // its two products satisfies it.
        return mapType switch
        {
            MapType.BPM => BpmLicence,
            MapType.Domain => ProductFeatureLicences.Domains,
            MapType.ComponentType or MapType.C4DiagramSet or MapType.C4Diagram => MapifyLicence,
            _ => NoLicence
        };
    }

    /// <summary>
    /// The order matters: None is refused first, then the ComponentType visible-in-map exemption
    /// applies, then the permission mapping, and only an empty mapping reaches the administrator
    /// fallback.
    /// </summary>
    private static bool IsPermitted(MapType mapType, List<Permission> permissions, bool isAdministrator, PermissionKind permissionKind)
    {
        if (mapType == MapType.None)
        {
            return false;
        }

        if (RequiresNoPermission(mapType, permissionKind))
        {
            return true;
        }

        // Once a mapping exists the administrator flag plays no part, and the caller's permissions
        // alone decide.
        PermissionObjectTypes[] relevantPermissions = permissionKind switch
        {
            PermissionKind.View => GetViewPermissions(mapType),
            PermissionKind.Edit => GetEditPermissions(mapType),
            PermissionKind.VisibleInMap => GetVisibleInMapPermissions(mapType),
            _ => Array.Empty<PermissionObjectTypes>()
        };

        if (relevantPermissions.Length > 0)
        {
            return HasAnyPermission(permissions, relevantPermissions);
        }

        // Reached only for unmapped types. CanEdit(Tag) has no edit mapping and is true only for
        // administrators, and because View has no administrator list, CanView of an unmapped type
        // such as Tag is always false.
        return RequiresAdministrator(mapType, permissionKind) && isAdministrator;
    }

    private static bool HasAnyPermission(List<Permission> permissions, params PermissionObjectTypes[] permissionObjectTypes)
    {
        foreach (var permissionObjectType in permissionObjectTypes)
        {
            // A null permission list is replaced by an empty one before each call, and the loop
            // stops at the first permission object type that Permission.IsPermitted accepts; an
            // empty array yields false.
            if (Permission.IsPermitted(permissions ?? new List<Permission>(), permissionObjectType))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checked before any mapping lookup, so the exemption also overrides the C4 diagram set
    /// permission that ComponentType would otherwise inherit through the view fallback.
    /// </summary>
    private static bool RequiresNoPermission(MapType mapType, PermissionKind permissionKind)
    {
        // A ComponentType needs no permission to be visible in the map.
        return permissionKind == PermissionKind.VisibleInMap && mapType == MapType.ComponentType;
    }

    /// <summary>
    /// Consulted only when IsPermitted finds no permission mapping for the kind; View has no
    /// administrator list and always returns false.
    /// </summary>
    private static bool RequiresAdministrator(MapType mapType, PermissionKind permissionKind)
    {
        return permissionKind switch
        {
            PermissionKind.Edit => mapType is
                MapType.Tag or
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
                MapType.TimeInterval or
                MapType.User or
                MapType.ActiveDirectoryGroup or
                MapType.Policy or
                MapType.Claim,

            PermissionKind.VisibleInMap => mapType is
                MapType.Tag or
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
                MapType.TimeInterval or
                MapType.User or
                MapType.ActiveDirectoryGroup or
                MapType.Policy or
                MapType.Claim,

            _ => false
        };
    }

    /// <summary>
    /// Each call allocates a new array. ComponentType is viewable with the C4 diagram set
    /// permission, image and file assets with the article permission, and resources with the
    /// monitor view permission.
    /// </summary>
    private static PermissionObjectTypes[] GetViewPermissions(MapType mapType)
    {
        return mapType switch
        {
            MapType.Integration => new[] { PermissionObjectTypes.Repository_Integrations },
            MapType.System => new[] { PermissionObjectTypes.Repository_Systems },
            MapType.Service => new[] { PermissionObjectTypes.Repository_Services },
            MapType.Contract => new[] { PermissionObjectTypes.Repository_Contracts },
            MapType.TransportContract => new[] { PermissionObjectTypes.Repository_Contracts },
            MapType.MessageType => new[] { PermissionObjectTypes.Repository_MessageTypes },
            MapType.EndPoint => new[] { PermissionObjectTypes.Repository_EndPoints },
            MapType.BPM => new[] { PermissionObjectTypes.Repository_BPMs },
            MapType.Domain => new[] { PermissionObjectTypes.Repository_Domains },
            MapType.CustomMetaData => new[] { PermissionObjectTypes.Repository_CustomMetaDatas },
            MapType.Article => new[] { PermissionObjectTypes.Repository_Articles },
            MapType.C4DiagramSet or MapType.C4Diagram or MapType.ComponentType => new[] { PermissionObjectTypes.Repository_C4DiagramSets },
            MapType.ImageAsset => new[] { PermissionObjectTypes.Repository_Articles },
            MapType.FileAsset => new[] { PermissionObjectTypes.Repository_Articles },
            MapType.Resource or MapType.MonitorView => new[] { PermissionObjectTypes.MonitorViews },
            MapType.LogView => new[] { PermissionObjectTypes.LogViews },
            _ => Array.Empty<PermissionObjectTypes>()
        };
    }

    /// <summary>
    /// TransportContract edits share the contract modify permission; types absent here, such as
    /// ComponentType or MonitorView, can be edited only by administrators through the fallback
    /// list.
    /// </summary>
    private static PermissionObjectTypes[] GetEditPermissions(MapType mapType)
    {
        return mapType switch
        {
            MapType.Integration => new[] { PermissionObjectTypes.Repository_Integration_Modify },
            MapType.System => new[] { PermissionObjectTypes.Repository_System_Modify },
            MapType.Service => new[] { PermissionObjectTypes.Repository_Service_Modify },
            MapType.Contract => new[] { PermissionObjectTypes.Repository_Contract_Modify },
            MapType.TransportContract => new[] { PermissionObjectTypes.Repository_Contract_Modify },
            MapType.MessageType => new[] { PermissionObjectTypes.Repository_MessageType_Modify },
            MapType.EndPoint => new[] { PermissionObjectTypes.Repository_EndPoint_Modify },
            MapType.BPM => new[] { PermissionObjectTypes.Repository_BPM_Modify },
            MapType.Domain => new[] { PermissionObjectTypes.Repository_Domain_Modify },
            MapType.CustomMetaData => new[] { PermissionObjectTypes.Repository_CustomMetaData_Modify },
            MapType.Article => new[] { PermissionObjectTypes.Repository_Article_Modify },
            MapType.C4DiagramSet or MapType.C4Diagram => new[] { PermissionObjectTypes.Repository_C4DiagramSet_Modify },
            MapType.ImageAsset => new[] { PermissionObjectTypes.Repository_Article_Modify },
            MapType.FileAsset => new[] { PermissionObjectTypes.Repository_Article_Modify },
            _ => Array.Empty<PermissionObjectTypes>()
        };
    }

    /// <summary>
    /// Types not listed fall back to their view mapping, so an Integration is visible in the map
    /// exactly when it is viewable; Tag is visible with any one of three permissions.
    /// </summary>
    private static PermissionObjectTypes[] GetVisibleInMapPermissions(MapType mapType)
    {
        return mapType switch
        {
            MapType.MonitorAgent or
            MapType.Application or
            MapType.Category => new[] { PermissionObjectTypes.MonitorViews },

            MapType.TransportContract => new[] { PermissionObjectTypes.Repository_Contracts },

            MapType.LogAgent or
            MapType.SearchField or
            MapType.SearchFieldExpression or
            MapType.LogStatusCode or
            MapType.DisplayField => new[] { PermissionObjectTypes.LogViews },

            MapType.Tag => new[]
            {
                PermissionObjectTypes.Repository_Articles,
                PermissionObjectTypes.MonitorViews,
                PermissionObjectTypes.LogViews
            },

            MapType.Stylesheet => new[] { PermissionObjectTypes.LogViews },

            _ => GetViewPermissions(mapType)
        };
    }

    /// <summary>
    /// The empty requirement shared by all types without a product licence, which makes IsLicensed
    /// return true for them.
    /// </summary>
    private static readonly IReadOnlyList<string> NoLicence = Array.Empty<string>();

    /// <summary>BPM map types (the "BPM" licence).</summary>
    private static readonly IReadOnlyList<string> BpmLicence = new[] { ProductFeatureLicences.BPM };

    /// <summary>C4 architecture models (the "Mapify" licence).</summary>
    private static readonly IReadOnlyList<string> MapifyLicence = new[] { ProductFeatureLicences.Mapify };
}
