/*
 * Registers the library's authorization policies and a per-request handler, then builds the
 * per-request Settings that the handler's base class consumes. For an authenticated request, the
 * handler resolves user, permission and system-parameter services from the request's own
 * container. It merges the user's general and repository permissions into one entry per object
 * type and narrows them further for plugin iframe requests. It returns null when there is no
 * HttpContext, the user is explicitly unauthenticated, or any step throws.
 */
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Authorization.Policies;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using System.Threading.Tasks;
using System;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Authorization.Services;
using System.Collections.Generic;

namespace Gallerel.WebAPICore.Authorization
{
	public static class AuthorizationExtensions
	{
		/// <summary>
		/// Instantiate all Authentication and Authorization policies and requirements for Gallerel.
		/// </summary>
		/// <param name="builder">IWebApplicationBuilder</param>
		public static void AddAuthorizationPoliciesAndRegisterGallerelAuthorizationHandler(this WebApplicationBuilder builder)
		{
			// Use NuGet module Gallerel.Libraries.Authorization
			Gallerel.Libraries.Authorization.Policies.AuthorizationExtensions.AddAuthorizationPolicies(builder, true);

			// Scoped lifetimes tie the handler and ScopedSettings to one request, matching the
			// per-request HttpContext the handler reads.
			builder.Services.AddScoped<IAuthorizationHandler, GallerelAuthorizationHandler>();
			builder.Services.AddScoped<ScopedSettings>();
		}
	}

	public class GallerelAuthorizationHandler: Gallerel.Libraries.Authorization.Policies.GallerelAuthorizationHandlerBase
	{
		private readonly ILogger<GallerelAuthorizationHandler> _logger;
		
		public GallerelAuthorizationHandler(
			ILogger<GallerelAuthorizationHandler> logger,
			ScopedSettings scopedSettings,
			IHttpContextAccessor httpContextAccessor) : base(scopedSettings, httpContextAccessor)
		{
			_logger = logger;
		}

		// Get the currently logged-on user, and the users permissions.
		protected override async Task<Settings> GetSettingsAsync(AuthorizationHandlerContext context)
		{
			HttpContext httpContext = _httpContextAccessor.HttpContext;

			try
			{
				// Only an explicit false stops processing, so a null Identity still goes on to
				// build settings.
				if (httpContext != null && context.User.Identity?.IsAuthenticated != false)
				{
					// Services come from RequestServices so that scoped services resolve within
					// the current request's scope.
					IServiceProvider serviceProvider = httpContext.RequestServices;
					
					UserService userService = serviceProvider.GetRequiredService<UserService>();
					PermissionsService permissionsService = serviceProvider.GetRequiredService<PermissionsService>();
					SystemParameterManager systemParameterManager = serviceProvider.GetRequiredService<SystemParameterManager>();
					
					var user = userService.GetCurrentUser();

					var settings = new Settings
					{
						CurrentUser = user,
						UserPermissions = permissionsService.GetCurrentUserActivePermissions(user),
						CustomerName = systemParameterManager.GetByKey(SystemParameterKeys.CustomerName).Value,
						Environment = systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value,
						EnvironmentColor = systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentColor).Value
					};

					// Add Repository Permissions
					var repositoryPermissions = permissionsService.GetCurrentUserActiveRepositoryPermissions(user);

					// Merge permissions, ensure no duplicates are added.
					var newPermissions = new List<Permission>();
					// Entries are deduplicated by ObjectType, and a denial from either source
					// wins. For example, type X allowed in user permissions but denied in
					// repository permissions yields a single X entry with Permitted false.
					foreach (var item in settings.UserPermissions.Union(repositoryPermissions))
					{
						Permission found = newPermissions.FirstOrDefault(p => p.ObjectType == item.ObjectType);

						if (found == null)
						{
							newPermissions.Add(item);
						}
						else
						{
							// If the permission is not permitted, set it to 'not permitted', blocking the item
							if (!found.Permitted || !item.Permitted)
							{
								// This changes the Permission instance that was first added to the
								// list, not a copy of it.
								found.Permitted = false;
							}
						}
					}

					// Invoked from an Iframe on a Plugin, example
					if (newPermissions != null && PluginSecurityHelper.IsRequestFromPluginIframe(_httpContextAccessor.HttpContext))
					{
						_logger.LogDebug("Request detected from plugin iframe, applying permission restrictions");
						// The filtered list replaces the merged one before it is stored in
						// settings.
						newPermissions = PluginSecurityHelper.FilterPermissionsForPluginContext(newPermissions);
					}

					settings.UserPermissions = newPermissions;

					return settings;
				}

				return null;
			}
			catch (Exception e)
			{
				// Any exception, including one from a parameter lookup, is logged, and the method
				// falls through to return null.
				_logger.LogError(e, "Error getting settings");
			}

			return null;
		}
	}
}
