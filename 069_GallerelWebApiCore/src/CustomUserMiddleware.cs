/*
 * ASP.NET Core middleware that works out the current user and their roles for each authenticated
 * request, stores the result in HttpContext.Items under the current-user key, and then calls the
 * next delegate. Under Windows authentication it loads any stored user by name. When the AD group
 * system parameter is on, it also matches the caller's Windows groups against active AD groups and
 * merges their roles, de-duplicated by role id. Any other authentication type throws. The class
 * also reads claim rows with their roles from a stored procedure through Dapper, using the
 * injected connection-string monitor.
 */
using Microsoft.AspNetCore.Http;

using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Authorization.Authentication;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Utils;
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

using Model = Gallerel.Libraries.Model.Config;

public class CustomUserMiddleware
{
	// Class <<->> DB table mapping

	public class Claim : Gallerel.Libraries.Model.Config.Interfaces.ConfigActiveDeletedItem
	{
		public Claim()
			: base()
		{
			// Claims built here, including those Dapper creates per row, start out active.
			this.IsActive = true;
		}

		public int? ClaimId { get; set; }

		[Required]
		public string Key { get; set; }

		[Required]
		public string Value { get; set; }

		public string Description { get; set; }

		public virtual ICollection<Gallerel.Libraries.Model.Config.Role> Roles { get; set; }

		public override int? GetItemId()
		{
			return this.ClaimId;
		}

		public override Gallerel.Libraries.Model.Config.Types.ConfigItemTypes GetConfigItemType()
		{
			return Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.CustomUser;
		}
	}



	public List<Claim> GetAllActiveClaims_Core()
	{
		// Passing false leaves deleted claims out of the stored procedure's result.
		return this.SelectAll_DAL(false);
	}



	public List<Claim> SelectAll_DAL(bool includeDeleted)
	{
		var _p = new Dapper.DynamicParameters();
		_p.Add("@includeDeleted", includeDeleted);
		return this.Query("cnfg_Claims_SelectAll", _p);
	}
	private List<Claim> Query(string procedureName, Dapper.DynamicParameters p)
	{
		// Each row is split at the RoleId column into a claim and a role, and rows for one claim
		// must be adjacent. For example, rows (1,A), (1,B), (2,null) give claim 1 with roles A and
		// B, and claim 2 with no roles.
		Claim current = null;
		var claims = new List<Claim>();

		// A new connection is opened for each query and disposed once the rows are mapped.
		using (var conn = new Microsoft.Data.SqlClient.SqlConnection(_connectionStrings.CurrentValue.GallerelConfigDatabaseConnectionString))
		{
			conn.Query<Claim, Model.Role, Claim>(
				procedureName,
				(adg, r) =>
				{
					if (current == null || current.ClaimId != adg.ClaimId)
					{
						adg.Roles = new System.Collections.ObjectModel.Collection<Gallerel.Libraries.Model.Config.Role>();

						claims.Add(adg);
						current = adg;
					}

					// A row whose role part is null still adds its claim, but with no role.
					if (r != null)
						current.Roles.Add(r);

					return current;
				},
				param: p,
				splitOn: "RoleId",
				commandType: System.Data.CommandType.StoredProcedure);
		}

		return claims;
	}



	private readonly RequestDelegate _next;
	private readonly Microsoft.Extensions.Options.IOptionsMonitor<Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel> _connectionStrings;
	/// <summary>
	/// Conventional middleware is built once, so per-request services come in as InvokeAsync
	/// parameters instead of through this constructor.
	/// </summary>
	public CustomUserMiddleware(RequestDelegate next, Microsoft.Extensions.Options.IOptionsMonitor<Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel> connectionStrings)
	{
		_next = next;
		_connectionStrings = connectionStrings;
	}


	public async Task InvokeAsync(
		HttpContext context,
		Gallerel.Libraries.Core.UserManager _userManager,
		Gallerel.Libraries.Core.ActiveDirectoryGroupManager _activeDirectoryGroupManager,
		UserAccessHelper _userAccessHelper)
	{
		var identity = context?.User.Identity;

		if (identity != null && identity.IsAuthenticated)
		{
			var username = identity?.Name;

			Model.User user = default;

			// Only Windows authentication is handled, and every other type reaches the default
			// branch and throws.
			switch (_userAccessHelper.GetAuthenticationType())
			{
				case GallerelAuthenticationType.Windows:
					// Hämta användaruppgifter om en användare skulle ha lagts upp sedan tidigare
					user = _userManager.GetByFullName(username, false);

					// Ladda AD grupp och håll på om vi har användaren sedan tidigare!
					if (_userAccessHelper.UseActiveDirectoryGroupSystemParameterKey())
					{
						var currentWindowsUserRoleGroups = _userAccessHelper.GetCurrentWindowsUserRoleGroups(identity);

						if (currentWindowsUserRoleGroups.Count > 0)
						{
							// A null list of AD groups throws a bare Exception, which fails the
							// request.
							var adGroups = _activeDirectoryGroupManager.GetAllActive() ?? throw new Exception();

							// Stored group names have the ".\" prefix removed before they are
							// compared with the caller's Windows group names.
							var adGroupMatching = adGroups.Where(a => currentWindowsUserRoleGroups.Any(w => Strings.Compare(w, a.DomainGroupName.Replace(@".\", ""), true))).ToList();

							var roles = adGroupMatching.SelectMany(ug => ug.Roles).Distinct<Model.Role>(new Role_Id_Comparer()).ToList();

							if (user == null)
							{
								// An unknown user gets a user object built on the fly only when
								// their AD groups give at least one role. Otherwise the user stays
								// null.
								if (roles.Count > 0)
									user = new Model.User()
									{
										DomainUserName = username,
										Roles = roles
									};
							}
							else
							{
								// Koppla ihop infon för User + ev AD Grupp, ta bort dubletter (vilket inte ska finnas...)
								if (roles.Count > 0)
								{
									// AD roles come first, so when Distinct finds a duplicate role
									// id it keeps the AD group's copy.
									roles.AddRange(user.Roles);

									user.Roles = roles.Distinct<Model.Role>(new Role_Id_Comparer()).ToList();
								}
							}
						}
					}

					break;


				default:
					throw new NotImplementedException($"Authentication {_userAccessHelper.GetAuthenticationType()} is not supported");
			}

			if (user != null)
			{
				// Hantera borttagna | inaktiva | grupptillhörigheter
				if (user.Roles.Any(r => r.IsDeleted))
				{
					// Deleted roles are dropped whether they came from the stored user or from AD
					// groups.
					user.Roles = user.Roles.Where(r => !r.IsDeleted).ToList();
				}
			}

			// For Controllers
			context.Items[Gallerel.Libraries.AspNetCore.ApplicationConstants._currentUser] = user;
		}
		else
			// For Controllers
			context.Items[Gallerel.Libraries.AspNetCore.ApplicationConstants._currentUser] = default;

		// The next delegate always runs, even when no user was resolved and the stored value is
		// null.
		await this._next(context);
	}
}
