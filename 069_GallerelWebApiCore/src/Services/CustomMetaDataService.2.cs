/*
 * Turns a JSON array of custom metadata filters into a list, but only when the current user's
 * active repository permissions allow custom metadata. Blank input, "[]" and users without that
 * permission all give null, so callers should treat null as "no filters" rather than expecting an
 * empty list.
 */
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.WebAPICore.Services
{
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
			if (string.IsNullOrWhiteSpace(str) || string.Equals(str, "[]"))
				return null;

			// The permission check runs before parsing, so a user without custom metadata
			// permission never has the string parsed.
			if (!Permission.IsPermitted(
					_permissionsService.GetCurrentUserActiveRepositoryPermissions(_scopedSettings.Settings.CurrentUser),
					PermissionObjectTypes.CustomMetaData,
					null
				))
				return null;
			
			// Malformed JSON makes JsonConvert throw, and that exception reaches the caller.
			return JsonConvert.DeserializeObject<List<CustomMetaDataFilter>>(str);
		}
	}
}
