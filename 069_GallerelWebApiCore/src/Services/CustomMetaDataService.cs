/*
 * Parses a JSON list of custom metadata filters from a request string, but only for a user whose
 * active repository permissions allow custom metadata.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Services;

public class CustomMetaDataService
{
    private readonly PermissionsService _permissionsService;
    private readonly ScopedSettings _scopedSettings;

    public CustomMetaDataService(PermissionsService permissionsService, ScopedSettings scopedSettings)
    {
        _permissionsService = permissionsService;
        _scopedSettings = scopedSettings;
    }

    public List<CustomMetaDataFilter> GetCustomMetaDataFiltersFromString(string str)
    {
        // Blank input and the literal "[]" both mean no filter and return null, not an empty list.
        if (string.IsNullOrWhiteSpace(str) || string.Equals(str, "[]")) return null;

        // The permission check runs only once the input is known to hold filters; a user without
        // the right gets null, the same result as no filter.
        var hasAccessToResource = Permission.IsPermitted(_permissionsService.GetCurrentUserActiveRepositoryPermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.CustomMetadata);
        if (!hasAccessToResource) return null;

        // The input must be a JSON array of filters; malformed JSON makes JsonConvert throw.
        return JsonConvert.DeserializeObject<List<CustomMetaDataFilter>>(str);
    }
}
