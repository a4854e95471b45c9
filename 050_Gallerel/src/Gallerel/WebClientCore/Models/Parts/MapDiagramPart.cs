/*
 * Builds the ng-init attribute that starts the map diagram's Angular controller. GenerateNgInit
 * collects the user's permissions, administrator state, licensed features and authentication mode.
 * MapTypePermissionTable turns these into map type entries. The entries and the part's own
 * settings are then written as literal JavaScript arguments, using the ToJs helpers.
 */
using System.Globalization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

internal sealed class MapDiagramPart : BasePart
{
    public bool Editable { get; set; }

    public bool MapifyMode { get; set; }

    public string? MapifyEntityType { get; set; }

    public int? MapifyEntityId { get; set; }

    public bool InModal { get; set; }

    public bool CanCreateMaps { get; set; }

    public string? CreateMapUrl { get; set; }

    public string NgManager { get; set; } = "null";

    public HtmlString GenerateNgInit(bool contractsEnabled, IHtmlHelper<MapDiagramPart> Html, Settings settings)
    {
        var servicesSettings = Html.ViewContext.HttpContext.RequestServices
            .GetRequiredService<IOptionsSnapshot<ServicesSettingsModel>>().Value;
        var userPermissions = settings?.UserPermissions;
        bool isAdministrator = Html.IsAdministrator();
        var licensedFeatures = MapTypePermissionTable.GetLicensedFeatures(Html.ViewBag.ActiveParts as GallerelFeaturesHelper);

        // The ViewBag value may be missing or may not be a bool. The pattern test treats both
        // cases as false.
        object useActiveDirectoryGroups = Html.ViewBag.UseActiveDirectoryGroups;
        var authenticationMode = MapTypePermissionTable.GetAuthenticationMode(
            servicesSettings,
            useActiveDirectoryGroups is bool useGroups && useGroups);

        string mapTypes = MapTypePermissionTable.ToMapifyEntries(
            MapTypePermissionTable.Build(userPermissions, isAdministrator, licensedFeatures, authenticationMode));

        // The argument order must match init's parameters. NgManager is inserted raw, so its
        // default "null" passes a JavaScript null. The map entries are wrapped in brackets to form
        // an array.
        string ngInit = $"ng-init=\"init({NgManager},{ToJsBool(Editable)},{ToJsBool(contractsEnabled)},[{mapTypes}],{ToJsBool(MapifyMode)},{ToJsString(MapifyEntityType)},{ToJsNumber(MapifyEntityId)},{ToJsBool(CanCreateMaps)},{ToJsString(CreateMapUrl)})\"";
        return new HtmlString(ngInit);
    }

    internal static string ToJsBool(bool value) => value ? "true" : "false";

    /// <summary>
    /// Backslashes are escaped before quotes, so the added escapes are not doubled. For example,
    /// it's becomes 'it\'s', and null becomes the bare literal null.
    /// </summary>
    internal static string ToJsString(string? value) =>
        value != null
            ? "'" + value.Replace("\\", "\\\\").Replace("'", "\\'") + "'"
            : "null";

    /// <summary>
    /// Invariant culture keeps the number free of locale formatting, so 1234 stays 1234. Null
    /// becomes null.
    /// </summary>
    internal static string ToJsNumber(int? value) =>
        value?.ToString(CultureInfo.InvariantCulture) ?? "null";
}
