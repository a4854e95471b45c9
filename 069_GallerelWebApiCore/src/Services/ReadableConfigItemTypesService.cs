/*
 * Works out which tag uses the signed-in user may read. It hands their active permissions, the
 * deployed product keys and the UseContracts switch to ReadableConfigItemTypes.ForTagUses.
 * Administrators return before any of these are gathered.
 */
using LazyCache;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Core;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebAPICore.Services;

/// <summary>
///  Provides the list of tag uses that the signed-in user is allowed to read.
/// </summary>
public class ReadableConfigItemTypesService
{
	private readonly UserService _userService;
	private readonly PermissionsService _permissionsService;
	private readonly ProductKeyService _productKeyService;
	private readonly SystemParameterManager _systemParameterManager;
	private readonly IAppCache _cache;

	public ReadableConfigItemTypesService(UserService userService,
			PermissionsService permissionsService,
			ProductKeyService productKeyService,
			SystemParameterManager systemParameterManager,
			IAppCache cache)
	{
		_userService = userService;
		_permissionsService = permissionsService;
		_productKeyService = productKeyService;
		_systemParameterManager = systemParameterManager;
		_cache = cache;
	}

	/// <summary>
	///  Returns the tag uses to keep readable for the signed-in user, or <see langword="null" /> to leave the catalog untouched (administrators). Tags carry no ConfigItemType; the type is derived from the tag use.
	/// </summary>
	public virtual IReadOnlyCollection<ConfigItemTypes>? TagUseKindsForCurrentUser()
	{
		// Administrator: leave the Tag catalog untouched.
		User currentUser = _userService.GetCurrentUser();

		// A null user is not treated as an administrator and goes on to the permission lookup.
		if (currentUser is not null && _userService.CurrentUserIsAdministrator())
		{
			return null;
		}

		// The switch is cached under a fixed key, so a later change to UseContracts is seen only
		// after that entry leaves the cache. The value must parse as true or false, or bool.Parse
		// throws.
		bool useContracts = _cache.GetOrAdd("BaseApiController_UseContracts", () => bool.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value!));
		List<Permission>? userPermissions = _permissionsService.GetCurrentUserActivePermissions(currentUser);

		// Always false here, so hidden tags are never included for non-administrators.
		bool canSeeHiddenTags = false;

		// The product keys of the deployed products.
		IEnumerable<string> productKeys = _productKeyService.GetProductKey().Data?.Keys ?? Enumerable.Empty<string>();

		// If GetProductKey returns no data, the key list is empty rather than null.
		bool useActiveDirectoryGroups = _cache.GetOrAdd("BaseApiController_UseActiveDirectoryGroups", () => bool.Parse(_systemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups).Value!));
		return ReadableConfigItemTypes.ForTagUses(userPermissions, canSeeHiddenTags, productKeys, useContracts, useActiveDirectoryGroups);
	}
}
