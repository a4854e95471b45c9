using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Agent.Mule.Authentication;

/// <summary>
/// Extension methods for configuring role-based authorization policies.
/// </summary>
public static class AuthorizationExtensions
{
	public const string AdminPolicyName = "AdminPolicy";
	public const string UserPolicyName = "UserPolicy";

	/// <summary>
	/// Role names must match the role claims the authentication handler issues, including case.
	/// </summary>
	public const string AdminRole = "Admin";
	public const string UserRole = "User";

	/// <summary>
	/// Adds authorization policies that map to Admin and User roles.
	/// </summary>
	/// <param name="services">The service collection.</param>
	/// <returns>The updated service collection.</returns>
	public static IServiceCollection AddAuthorizationPolicies(this IServiceCollection services)
	{
		services.AddAuthorization(options =>
		{
			// Admin: requires the Admin role
			options.AddPolicy(AdminPolicyName, policy =>
			{
				policy.RequireRole(AdminRole);
			});

			// User: requires the User or Admin role
			options.AddPolicy(UserPolicyName, policy =>
			{
				// RequireRole passes if the caller holds any one listed role, so admins also
				// satisfy this policy.
				policy.RequireRole(UserRole, AdminRole);
			});

			// Fallback: any authenticated user
			options.FallbackPolicy = new AuthorizationPolicyBuilder()
				.RequireAuthenticatedUser()
				.Build();
		});

		return services;
	}
}
