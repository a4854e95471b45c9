namespace Gallerel.Libraries.Authorization.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Security.Claims;
  using System.Security.Principal;

  using Microsoft.AspNetCore.Http;
  using Microsoft.Extensions.Logging;

  using Gallerel.Libraries.Authorization.Authentication.Extensions;
  using Gallerel.Libraries.Authorization.Helpers;
  using Gallerel.Libraries.Common.Generic;
  using Gallerel.Libraries.Core;
  using Gallerel.Libraries.Model.Config;
  using Gallerel.Libraries.Model.Config.Comparers;
  using Claim = Gallerel.Libraries.Model.Config.Claim;

  /// <summary>
  /// UserService.
  /// </summary>
  public class UserService
  {
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly UserManager _userManager;
    private readonly ActiveDirectoryGroupManager _activeDirectoryGroupManager;
    private readonly AuthPolicyManager _authPolicyManager;
    private readonly ILogger<UserService> _logger;
    private readonly UserAccessHelper _userAccessHelper;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserService" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="userAccessHelper">The user access helper.</param>
    /// <param name="userManager">The user manager.</param>
    /// <param name="activeDirectoryGroupManager">The user group manager.</param>
    /// <param name="authPolicyManager">The authentication policies role manager.</param>
    /// <param name="httpContextAccessor">The HTTP context accessor.</param>
    public UserService(ILogger<UserService> logger, UserAccessHelper userAccessHelper, UserManager userManager, ActiveDirectoryGroupManager activeDirectoryGroupManager, AuthPolicyManager authPolicyManager, IHttpContextAccessor httpContextAccessor)
    {
      this._logger = logger;
      this._userAccessHelper = userAccessHelper;
      this._userManager = userManager;
      this._activeDirectoryGroupManager = activeDirectoryGroupManager;
      this._authPolicyManager = authPolicyManager;
      this._httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Gets the roles for user.
    /// </summary>
    /// <param name="userClaims">The user claims.</param>
    /// <param name="roles"></param>
    /// <param name="cacheKey"></param>
    /// <returns>List&lt;Role&gt;.</returns>
    public List<Role> GetRolesForUser(List<Claim> userClaims = null, string cacheKey = null, List<Role> roles = null)
    {
      // STEP 0: Get claims from user if not passed in.
      if (userClaims == null)
      {
        userClaims = this.GetClaimsForUser();
      }

      // STEP 1: Get roles from claims if not passed in.
      if (roles == null)
      {
        // If cacheKey is null, we need to generate it from claims.
        if (cacheKey == null)
        {
          // Becomes an empty string when there is no nameidentifier claim, and that empty key is
          // still used for the lookup.
          cacheKey = this.GenerateCacheKeyFromClaims(userClaims);
        }

        // STEP 2: Get roles for user based on cacheKey.
        roles = this._authPolicyManager.GetClaimsPoliciesRolesMultiQuery(false, cacheKey);
      }

      // A role is kept only if at least one of its policies has every claim matched by the user.
      // Policies without claims never match, and roles without policies are dropped. For example,
      // a role with P1 {A=1, B=2} and P2 {C=3}, checked against user claims A=1 and B=2, is
      // returned with P1 only. The results are new Role objects, so the input roles are left
      // unchanged.
      HashSet<Role> resultRoles = new HashSet<Role>();

      // Step 3: Validate if all claims in a policy is matched with user claims, if not remove claims and policy from the role., ex: Role Local A has 2 policies, first will match and and second will not, it should be removed from the role.
      foreach (var userRole in roles)
      {
        if (userRole.Policies != null && userRole.Policies.Count != 0)
        {
          List<Policy> resultPolicies = new List<Policy>();

          // STEP 3.1: Get policies for each role if there is any
          foreach (var policy in userRole.Policies)
          {
            // Step 3.2: Get claims for each policy
            if (policy.Claims != null && policy.Claims.Count != 0)
            {
              // we need all claims to get status true for every policy
              bool policyHasAllUserClaim = true;

              // STEP 3.2: We have to check for all claims for a policy
              foreach (var requiredClaim in policy.Claims)
              {
                // Keys and values on both sides are trimmed before comparison, so surrounding
                // whitespace never blocks a match.
                bool claimMatch = userClaims.Any(userClaim => Strings.Compare(userClaim.Key?.Trim(), requiredClaim.Key?.Trim()) && Strings.Compare(userClaim.Value?.Trim(), requiredClaim.Value?.Trim()));

                // Step 3.4: If we cant match once, break
                if (!claimMatch)
                {
                  policyHasAllUserClaim = false;
                  break;
                }
              }

              // Step 3.6: Add policy if all claims match
              if (policyHasAllUserClaim)
              {
                resultPolicies.Add(policy);
              }
            }
          }

          // Step 3.7: Add role if there is any policies with claims MATCH
          if (resultPolicies.Any())
          {
            resultRoles.Add(new Role
            {
              RoleId = userRole.RoleId,
              Name = userRole.Name,
              Policies = resultPolicies
            });
          }
        }
      }

      return resultRoles.ToList();
    }

    private List<Claim> GetClaimsForUser()
    {
      // A missing HttpContext, or an identity that is not a ClaimsIdentity, yields an empty list.
      IIdentity identity = this._httpContextAccessor.HttpContext?.User.Identity;

      var resultClaims = new List<Claim>();

      var claimsIdentity = identity as ClaimsIdentity;

      if (claimsIdentity is not null)
      {
        foreach (var claim in claimsIdentity.Claims)
        {
          resultClaims.Add(new Claim
          {
            Key = claim.Type,
            Value = claim.Value,
          });
        }
      }

      return resultClaims;
    }

    private string GenerateCacheKeyFromClaims(List<Claim> claims)
    {
      string subject = claims.GetClaimValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");

      if (subject == null)
      {
        this._logger.LogCritical("No subjectClaim found in the token. User will not have any roles.");
        return string.Empty;
      }

      var issuer = claims.GetClaimValue("iss");

      var audience = claims.GetClaimValue("aud");
      // Format is issuer:audience:subject. For example, iss "idp", aud "api" and subject "42" give
      // "idp:api:42". A null issuer or audience interpolates as empty, giving "::42".
      string cacheKey = $"{issuer}:{audience}:{subject}";
      return cacheKey;
    }

    /// <summary>
    /// Gets the current user.
    /// </summary>
    /// <returns>User.</returns>
    public virtual User GetCurrentUser()
    {
      var identity = this._httpContextAccessor.HttpContext?.User.Identity;
      // Null when there is no HttpContext or identity.
      var authenticatedUserName = identity?.Name;

      User user;

      if (this._userAccessHelper.GetAuthenticationType() == Authentication.GallerelAuthenticationType.Windows)
      {
        // May be null when no stored user has this name. Group roles below can still produce a
        // user.
        user = this._userManager.GetByFullName(authenticatedUserName, false);

        // If not found by user name, we can try to find by user default roles from Active directory groups. (And only if we use it i.e. not None Skip and not all roles have a group)
        if (this._userAccessHelper.UseActiveDirectoryGroupSystemParameterKey())
        {
          var windowsUserGroups = this._userAccessHelper.GetCurrentWindowsUserRoleGroups(identity);

          // If user not found, we can try to find by user default roles.
          if (windowsUserGroups.Count > 0)
          {
            // A null group list from the manager is turned into an exception rather than treated
            // as "no groups".
            var allUsersGroups = this._activeDirectoryGroupManager.GetAllActive() ?? throw new Exception();

            // Any .\ in stored group names is removed before comparing them with the Windows group
            // names.
            var usersGroups = allUsersGroups.Where(a => windowsUserGroups.Any(w => Strings.Compare(w, a.DomainGroupName.Replace(@".\", ""), true))).ToList();

            // Return roles from groups.
            var userRoles = usersGroups.SelectMany(ug => ug.Roles).Distinct<Role>(new Role_Id_Comparer()).ToList();

            // An unknown user gets a transient User only if the groups grant at least one role.
            // Otherwise the result stays null.
            if (user == null)
            {
              if (userRoles.Count > 0)
              {
                user = new User
                {
                  DomainUserName = authenticatedUserName,
                  Roles = userRoles
                };
              }
            }
            else
            {
              if (userRoles.Count > 0)
              {
                // Group roles come first, so when ids collide, Distinct keeps the group's Role
                // object over the stored one.
                userRoles.AddRange(user.Roles);

                user.Roles = userRoles.Distinct<Role>(new Role_Id_Comparer()).ToList();
              }
            }
          }
        }
      }
      else if (this._userAccessHelper.GetAuthenticationType() == Authentication.GallerelAuthenticationType.OAuth)
      {
        var claims = this.GetClaimsForUser();

        var cacheKey = this.GenerateCacheKeyFromClaims(claims);

        // The OAuth path always returns a User, even one with no roles. The cache key is kept on
        // the user.
        var roles = this.GetRolesForUser(claims, cacheKey);

        user = new User
        {
          Domain = null,
          Name = authenticatedUserName,
          Roles = roles,
          CacheKey = cacheKey
        };
      }
      else
      {
        // Any other authentication type fails here, so CurrentUserIsAdministrator throws for it as
        // well.
        throw new NotImplementedException($"Authentication {this._userAccessHelper.GetAuthenticationType()} is not supported");
      }

      if (user != null)
      {
        // Remove Deleted Roles
        if (user.Roles.Any(r => r.IsDeleted))
        {
          user.Roles = [.. user.Roles.Where(r => !r.IsDeleted)];
        }
      }

      return user;
    }

    /// <summary>
    /// Currents the user has admin access.
    /// </summary>
    /// <returns>System.Boolean.</returns>
    public virtual bool CurrentUserIsAdministrator()
    {
      var currentUser = this.GetCurrentUser();

      if (currentUser == null)
      {
        return false;
      }

      // Role id 0 is the administrator role. With no resolved user, the answer is false.
      return currentUser.Roles.Any(r => r.RoleId == 0);
    }

    /// <summary>
    /// Whether the current user still holds the Administrators role (id 0) when the given roles,
    /// with their edited policies and claims, replace the stored ones.
    /// </summary>
    public virtual bool KeepsAdministratorsRole(List<Role> roles)
    {
      return this.GetRolesForUser(roles: roles).Any(r => r.RoleId == 0);
    }

    /// <summary>
    /// The resource scope of the current user: unrestricted for administrators and callers with
    /// no resolved user or no roles, otherwise the user's role ids.
    /// </summary>
    public virtual ResourceAccess GetCurrentResourceAccess()
    {
      var roles = this.GetCurrentUser()?.Roles;

      if (roles == null || roles.Count == 0 || roles.Any(r => r.RoleId == 0))
      {
        return ResourceAccess.All;
      }

      return ResourceAccess.ForRoles(roles.Where(r => r.RoleId.HasValue).Select(r => r.RoleId.Value));
    }
  }
}
