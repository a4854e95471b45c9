using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;

using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Authorization.Services;

/// <summary>
/// Service responsible for managing user-related operations in the Gallerel system.
/// Handles user authentication, authorization, and role management for both Windows and OpenID-based authentication methods.
/// </summary>
public class UserService
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly Settings _settings;
    private readonly UserManager _userManager;
    private readonly ActiveDirectoryGroupManager _activeDirectoryGroupManager;
    private readonly UserAccessHelper _userAccessHelper;

    private User _currentUser;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserService"/> class.
    /// </summary>
    /// <param name="userAccessHelper">Helper class for user access operations.</param>
    /// <param name="userManager">Manager class for user operations.</param>
    /// <param name="activeDirectoryGroupManager">Manager class for Active Directory group operations.</param>
    /// <param name="httpContextAccessor">Accessor for the HTTP context.</param>
    public UserService(
        UserAccessHelper userAccessHelper,
        UserManager userManager,
        ActiveDirectoryGroupManager activeDirectoryGroupManager,
        IHttpContextAccessor httpContextAccessor)
    {
        _userAccessHelper = userAccessHelper;
        _userManager = userManager;
        _activeDirectoryGroupManager = activeDirectoryGroupManager;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Retrieves the current user's information based on the authenticated user or impersonation.
    /// </summary>
    /// <returns>The current user object with all assigned roles.</returns>
    public User GetCurrentUser()
    {
        var userName = _httpContextAccessor.HttpContext?.User.Identity?.Name;
        User currentUser;

        // 📌 Gallerel Known User found
        if (_userAccessHelper.GetAuthenticationType().Compare("WindowsAuth", true))
        {
            currentUser = _userManager.GetByFullName(userName, false);

            // 📖 If UseActiveDirectoryGroups is true, we need to check Active Directory Groups for roles.
            if (_userAccessHelper.UseActiveDirectoryGroupSystemParameterKey())
            {
                // 📖 Find all Window user groups user is a member of, compare that with Active Directory Groups in Gallerel and return those if any.
                var currentWindowsUserRoleGroups = _userAccessHelper.GetCurrentWindowsUserRoleGroups(_httpContextAccessor.HttpContext?.User.Identity);
                if (currentWindowsUserRoleGroups.Count > 0)
                {
                    // 🤖 Ok The user is a member of one or more Windows user groups, find the Roles mapped to Active Directory Groups.
                    var roles = _activeDirectoryGroupManager.GetAllActive()
                        .Where(a => currentWindowsUserRoleGroups.Any(w => w.Compare(a.DomainGroupName.Replace(@".\", ""), true)))
                        .SelectMany(ug => ug.Roles)
                        .Distinct(new Role_Id_Comparer())
                        .ToList();

                    if (currentUser == null)
                    {
                        if (roles.Count > 0)
                        {
                            // 📖 Attach roles from user groups to current user.
                            currentUser = new User
                            {
                                DomainUserName = userName,
                                Roles = roles,
                            };
                        }
                    }
                    else if (roles.Count > 0)
                    {
                        // 📖 Attach roles from user groups to existing instance of current user.
                        roles.AddRange(currentUser.Roles);
                        currentUser.Roles = roles.Distinct(new Role_Id_Comparer()).ToList();
                    }
                }
            }
        }
        else if (_userAccessHelper.GetAuthenticationType().Compare("OpenId", true))
        {
            // The User will have the Role "Administrator" for OpenId connect logins.
            currentUser = new User
            {
                Name = userName,
                Roles =
                [
                    new() { Name = "Administrator", RoleId = 0 }
                ],
            };
        }
        else
        {
            throw new NotImplementedException($@"Authentication {_userAccessHelper.GetAuthenticationType()} is not supported");
        }

        if (currentUser != null)
        {
            if (currentUser.Roles.Any(r => ((ConfigDeletedItem)r).IsDeleted))
            {
                currentUser.Roles = [.. currentUser.Roles.Where(r => !((ConfigDeletedItem)r).IsDeleted)];
            }
        }

        return currentUser;
    }

    /// <summary>
    /// Determines if the current user has administrative privileges in the system.
    /// </summary>
    /// <returns>True if the user is an administrator; otherwise, false.</returns>
    public bool CurrentUserIsAdministrator()
    {
        var resultat = false;

        var user = GetCurrentUser();

        if (user is null)
        {
            return false;
        }

        // 📄 0 = Administrator Role
        if (user.Roles.Any(r => r.RoleId is 0))
        {
            resultat = true;
        }

        return resultat;
    }
}
