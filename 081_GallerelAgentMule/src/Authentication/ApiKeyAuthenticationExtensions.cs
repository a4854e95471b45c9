using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Agent.Mule.Authentication
{
	/// <summary>
	/// Extension methods for registering API Key authentication.
	/// </summary>
	public static class ApiKeyAuthenticationExtensions
	{
		/// <summary>
		/// Used both as the scheme name and as the default, so these must stay the same string.
		/// </summary>
		public const string ApiKeyScheme = "ApiKey";
		/// <summary>
		/// Adds API Key authentication to the service collection.
		/// </summary>
		/// <param name="services">The service collection.</param>
		/// <returns>The updated service collection.</returns>
		public static IServiceCollection AddApiKeyAuthentication(this IServiceCollection services)
		{
			services.AddAuthentication(options =>
			{
				// Both defaults point at this scheme, so endpoints that name no scheme
				// authenticate and challenge through the API key handler.
				options.DefaultAuthenticateScheme = ApiKeyScheme;
				options.DefaultChallengeScheme = ApiKeyScheme;
			}).AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>(ApiKeyScheme, null);

			return services;
		}
	}
}
