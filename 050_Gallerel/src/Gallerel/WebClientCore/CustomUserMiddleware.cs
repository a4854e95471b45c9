/*
 * ASP.NET Core middleware that, for authenticated requests under Windows authentication, builds
 * the caller's user record and stores it in HttpContext.Items["_currentUser"] before passing the
 * request on. The stored user is looked up by full name, and, when the active directory group
 * setting is on, roles from matching active groups are merged in. Deleted roles are then removed.
 * Unauthenticated requests pass through untouched, and any other authentication type throws.
 */
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;

namespace Gallerel.WebClientCore;

public class CustomUserMiddleware
{
	private readonly RequestDelegate _next;

	public CustomUserMiddleware(RequestDelegate next)
	{
		_next = next;
	}

	/// <summary>
	/// The managers and helper are resolved per request as InvokeAsync parameters, not in the
	/// constructor, which runs only once.
	/// </summary>
	public async Task InvokeAsync(
		HttpContext context,
		UserManager _userManager,
		ActiveDirectoryGroupManager _activeDirectoryGroupManager,
		UserAccessHelper _userAccessHelper)
	{
		if (context?.User.Identity == null || !context.User.Identity.IsAuthenticated)
		{
			await _next(context);
		}
		else
		{
			var userIdentitySystem = context.User.Identity?.Name ?? "";

			Libraries.Model.Config.User permittedUser;

			if (_userAccessHelper.GetAuthenticationType().Compare("WindowsAuth"))
			{
				permittedUser = _userManager.GetByFullName(userIdentitySystem, false);

				if (_userAccessHelper.UseActiveDirectoryGroupSystemParameterKey())
				{
					var currentWindowsUserRoleGroups =
						_userAccessHelper.GetCurrentWindowsUserRoleGroups(context.User.Identity);

					if (currentWindowsUserRoleGroups.Count > 0)
					{
						var activeDirectoryGroups = _activeDirectoryGroupManager.GetAllActive() ?? null;
						if (activeDirectoryGroups == null)
						{
							throw new Exception();
						}

						// The ".\" prefix is stripped from each stored group name before it is
						// compared with the caller's Windows groups.
						var activeUserGroups = activeDirectoryGroups.Where(a =>
							currentWindowsUserRoleGroups.Any(w => w.Compare(a.DomainGroupName.Replace(@".\", "")))).ToList();

						// This branch runs even when no group matched, so an unknown caller then
						// gets a new user with an empty role list.
						if (permittedUser == null)
						{
							var combinedRoles =
								(activeUserGroups.SelectMany(ug =>
									ug.Roles)).Distinct(new Libraries.Model.Config.Comparers.Role_Id_Comparer()).ToList();

							permittedUser = new Libraries.Model.Config.User() { DomainUserName = userIdentitySystem, Roles = combinedRoles };
						}
						else if (activeUserGroups.Count > 0)
						{
							// A known user in no matching group keeps only their own roles,
							// because this branch is skipped.
							var combinedRoles = (activeUserGroups.SelectMany(ug =>
								ug.Roles)).ToList();

							combinedRoles.AddRange(permittedUser.Roles); // User level roles shall be added on top of Group level roles...

							// Now, ensure distinct
							permittedUser.Roles = combinedRoles.Distinct(new Libraries.Model.Config.Comparers.Role_Id_Comparer()).ToList();
						}
					}
				}
			}
			else
			{
				throw new NotImplementedException($"Authentication {_userAccessHelper.GetAuthenticationType()} is not supported");
			}

			// This fallback means the role filtering below never sees a null user.
			if (permittedUser == null)
			{
				permittedUser = new Libraries.Model.Config.User() { DomainUserName = userIdentitySystem, Roles = [] };
			}

			// Remove deleted roles that user may have...
			if (permittedUser.Roles.Any(r => r.IsDeleted))
			{
				permittedUser.Roles = permittedUser.Roles.Where(r => !r.IsDeleted).ToList();
			}

			// Store the loaded user in HttpContext.Items
			context.Items["_currentUser"] = permittedUser;

			await _next(context);
		}
	}
}
