using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config;
using System.Globalization;

namespace Gallerel.WebClientCore.Helpers;

/// <summary>
/// Derives the per-map-type permission flags for a user from their permissions, the administrator bit and the licence state, using the
/// per-type checks in <see cref="MapTypePermissions"/>.
/// </summary>
public static class MapTypePermissionTable
{
    /// <summary>
    /// The map types a user's permission flags are built for, in table order.
    /// </summary>
    public static readonly IReadOnlyList<MapType> OrderedMapTypes = new[] { MapType.Map, MapType.Link, MapType.RuleMapify, MapType.MessageBox, MapType.StringDictionary, MapType.UserPermission };

    /// <summary>
    /// Builds the permission table for one user: one entry per <see cref="OrderedMapTypes"/> row, holding whether the user may view, edit or
    /// make the type visible in a map, and whether the type is covered by the licensed features. A null permission list behaves as a user
    /// without any permissions. An authenticationMode leaves out the map types that mode does not use.
    /// </summary>
    public static IReadOnlyList<Entry> Build(List<Permission> userPermissions, bool isAdministrator, ISet<string> licensedFeatures, (bool WindowsAuthentication, bool UseActiveDirectoryGroups)? authenticationMode = null)
    {
        var permissions = userPermissions ?? [];

        // Entries follow OrderedMapTypes order. ToList runs the checks once, so repeated reads of
        // the result do not repeat them.
        return OrderedMapTypes.Where(mapType => authenticationMode is not { } mode || MapTypePermissions.IsUsedByAuthentication(mapType, mode.WindowsAuthentication, mode.UseActiveDirectoryGroups)).Select(mapType => new Entry(mapType, MapTypePermissions.CanView(mapType, permissions, isAdministrator), MapTypePermissions.CanEdit(mapType, permissions, isAdministrator), MapTypePermissions.CanBeVisibleInMap(mapType, permissions, isAdministrator), MapTypePermissions.IsLicensed(mapType, licensedFeatures))).ToList();
    }

    /// <summary>
    /// Windows authentication when no identity provider is set (as the start picks Negotiate); Active Directory groups count only under it.
    /// </summary>
    public static (bool WindowsAuthentication, bool UseActiveDirectoryGroups) GetAuthenticationMode(ServicesSettingsModel servicesSettings, bool useActiveDirectoryGroups)
    {
        var windowsAuthentication = servicesSettings?.Authenticationtype != "OpenId";
        return (windowsAuthentication, windowsAuthentication && useActiveDirectoryGroups);
    }

    /// <summary>
    /// The licensed feature set derived from the active parts, mapped to the licence keys <see cref="MapTypePermissions.IsLicensed"/>
    /// understands. A null helper yields an empty set.
    /// </summary>
    public static ISet<string> GetLicensedFeatures(GallerelFeaturesHelper activeParts)
    {
        // Keys compare ignoring case, so "bpm" and "BPM" are one entry.
        var licensedFeatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (activeParts is null)
        {
            return licensedFeatures;
        }

        // These strings are the keys passed on to IsLicensed; a disabled feature leaves its key
        // out of the set.
        if (activeParts.IsEnabled(GallerelFeatures.BPM))
        {
            licensedFeatures.Add("BPM");
        }

        if (activeParts.IsEnabled(GallerelFeatures.Mapify))
        {
            licensedFeatures.Add("Mapify");
        }

        return licensedFeatures;
    }

    /// <summary>
    /// Serialises the entries as comma-separated JavaScript object-literal values (without the surrounding square brackets) holding the map
    /// type and its view, edit and visible-in-map permissions.
    /// </summary>
    public static string ToMapifyEntries(IEnumerable<Entry> entries)
    {
        // Doubled braces emit literal braces. An empty input gives an empty string, so wrapping it
        // in brackets still yields an empty array.
        return string.Join(",", entries.Select(entry =>
            $"{{ mapType: {ToJsNumber(entry.MapType)}, viewPermission: {ToJsBool(entry.ViewPermission)}, editPermission: {ToJsBool(entry.EditPermission)}, visibleInMapPermission: {ToJsBool(entry.VisibleInMapPermission)} }}"));
    }

    /// <summary>
    /// Serialises the entries as a JavaScript object literal keyed by the map type number, each value holding the open-side view and edit
    /// flags of that map type.
    /// </summary>
    public static string ToEntityViewLiteral(IEnumerable<Entry> entries)
    {
        // An empty input gives "{}". Without the licence both flags are false whatever the
        // permissions, e.g. {1:{view:false,edit:false}} for a map type numbered 1.
        return "{" + string.Join(",", entries.Select(entry =>
            $"{ToJsNumber(entry.MapType)}:{{view:{ToJsBool(entry.CanOpenView)},edit:{ToJsBool(entry.CanOpenEdit)}}}")) + "}";
    }

    private static string ToJsBool(bool value)
    {
        // bool.ToString gives "True" or "False", which JavaScript reads as identifiers rather than
        // booleans, so lowercase literals are written.
        return value ? "true" : "false";
    }

    private static string ToJsNumber(MapType mapType)
    {
        // The invariant culture keeps the number in plain digits with a "-" sign whatever the
        // request culture, so the emitted script still parses.
        return ((int)mapType).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One row of the table: a map type with its resolved per-user permissions and licence flag.
    /// </summary>
    public sealed record Entry(MapType MapType, bool ViewPermission, bool EditPermission, bool VisibleInMapPermission, bool Licensed)
    {
        /// <summary>
        /// Whether the map type may be opened for viewing: its view or edit permission is granted and it is licensed.
        /// </summary>
        public bool CanOpenView => (ViewPermission || EditPermission) && Licensed;

        /// <summary>
        /// Whether the map type may be opened for editing: its edit permission is granted and it is licensed.
        /// </summary>
        public bool CanOpenEdit => EditPermission && Licensed;
    }
}
