namespace Gallerel.LogApiCore.Authorization;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.SettingsModels;

/// <summary>
/// Provides extension methods for configuring authorization policies and services in the application's dependency
/// injection container.
/// </summary>
public static class AuthorizationExtensions
{
	/// <summary>
	/// Adds authorization policies and registers Gallerel authorization handler services for the application.
	/// </summary>
	/// <param name="builder">The WebApplicationBuilder instance used to configure services and policies for the application.</param>
	public static void AddAuthorizationPoliciesAndRegisterGallerelAuthorizationHandler(this WebApplicationBuilder builder)
	{
		builder.Services.AddAuthorization(options =>
		{
			options.AddPolicy("Authenticated", policy => policy.Requirements.Add(new GallerelLogApiAuthorizationRequirement()));
		});

		builder.Services.AddSingleton<IAuthorizationHandler, GallerelLogApiAuthorizationHandler>();
	}
}

/// <summary>
/// Handles authorization requirements for the Gallerel log API based on the configured authentication type.
/// </summary>
/// <remarks>This handler evaluates the current user's authentication state according to the application's
/// authentication configuration. It supports both OpenId and Windows authentication scenarios, ensuring that only
/// properly authenticated users are granted access to protected resources. Custom authorization requirements can be
/// enforced by supplying a GallerelLogApiAuthorizationRequirement to the authorization policy.</remarks>
public class GallerelLogApiAuthorizationHandler : AuthorizationHandler<GallerelLogApiAuthorizationRequirement>
{
	private readonly IOptionsMonitor<ServicesSettingsModel> _optionsMonitor;

	/// <summary>
	/// Initializes a new instance of the <see cref="GallerelLogApiAuthorizationHandler"/> class.
	/// </summary>
	/// <param name="optionsMonitor">The options monitor for ServicesSettingsModel.</param>
	public GallerelLogApiAuthorizationHandler(
		IOptionsMonitor<ServicesSettingsModel> optionsMonitor)
	{
		this._optionsMonitor = optionsMonitor;
	}

	/// <summary>
	/// Evaluates the specified authorization requirement according to the configured authentication type.
	/// </summary>
	/// <remarks>In OpenId mode the requirement succeeds only for an authenticated user, otherwise authorization fails.
	/// In WindowsAuth mode the requirement always succeeds. For any other authentication type the requirement is left
	/// unhandled.</remarks>
	/// <param name="context">The current AuthorizationHandlerContext used for evaluating and granting authorization.</param>
	/// <param name="requirement">The GallerelLogApiAuthorizationRequirement being evaluated.</param>
	protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, GallerelLogApiAuthorizationRequirement requirement)
	{
		var settings = this._optionsMonitor.CurrentValue;

		switch (settings.Authenticationtype)
		{
			case "OpenId":

				if (context.User.Identity != null && context.User.Identity.IsAuthenticated)
				{
					// User is authenticated, satisfy the requirement
					context.Succeed(requirement);

					return Task.CompletedTask;
				}
				else
				{
					context.Fail();
				}

				break;

			case "WindowsAuth":

				// No need for any explicit authentication for Windows auth
				context.Succeed(requirement);

				break;

			default:
				break;
		}

		return Task.CompletedTask;
	}
}

/// <summary>
/// Authorization requirement evaluated by <see cref="GallerelLogApiAuthorizationHandler"/>.
/// </summary>
/// <seealso cref="Microsoft.AspNetCore.Authorization.IAuthorizationRequirement" />
public class GallerelLogApiAuthorizationRequirement : IAuthorizationRequirement
{
	/// <summary>
	/// Initializes a new instance of the <see cref="GallerelLogApiAuthorizationRequirement"/> class.
	/// </summary>
	public GallerelLogApiAuthorizationRequirement()
	{
	}
}
