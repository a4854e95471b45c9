using Microsoft.AspNetCore.Authorization;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Extension methods for configuring MCP authorization policies.
/// </summary>
public static class AuthorizationServiceExtensions
{
    /// <summary>
    /// Adds authorization policies appropriate for the configured auth mode.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="authMode">The authentication mode: None, Windows, or OAuth.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddMcpAuthorization(this IServiceCollection services, AuthMode authMode)
    {
        // Each mode registers the same nine tool policy names, so endpoints can name them whatever
        // the mode.
        switch (authMode)
        {
            case AuthMode.None:
                AddPermissivePolicies(services);
                break;
            case AuthMode.Windows:
                AddWindowsPolicies(services);
                break;
            case AuthMode.OAuth:
                AddOAuthPolicies(services);
                break;
            default:
                // An unknown mode fails at startup instead of leaving the app with no policies.
                throw new ArgumentOutOfRangeException(nameof(authMode), authMode, $"Unsupported auth mode: {authMode}");
        }

        return services;
    }

    /// <summary>
    /// Auth mode None — all policies pass through without checking any identity.
    /// </summary>
    private static void AddPermissivePolicies(IServiceCollection services)
    {
        // No custom handler is registered in this mode; the built-in handler evaluates the
        // assertion policy.
        services.AddAuthorizationCore(options =>
        {
            // The assertion ignores the user, so anonymous callers pass too.
            var allowAll = new AuthorizationPolicyBuilder()
                .RequireAssertion(_ => true)
                .Build();

            options.DefaultPolicy = allowAll;
            // With no fallback, endpoints without authorization metadata are not checked at all.
            options.FallbackPolicy = null;

            // Tool-level policies
            AddAllToolPolicies(options, allowAll);
        });
    }

    /// <summary>
    /// Auth mode Windows — default policy requires authentication + AllowedUsers match.
    /// </summary>
    private static void AddWindowsPolicies(IServiceCollection services)
    {
        // Without this handler the AllowedUserRequirement is never met and every request is
        // denied.
        services.AddScoped<IAuthorizationHandler, AllowedUserAuthorizationHandler>();

        services.AddAuthorization(options =>
        {
            var allowedUser = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddRequirements(new AllowedUserRequirement())
                .Build();

            options.DefaultPolicy = allowedUser;
            // The fallback makes endpoints without authorization metadata also require an allowed
            // user.
            options.FallbackPolicy = allowedUser;

            // Tool-level policies (same as default for Windows mode)
            AddAllToolPolicies(options, allowedUser);
        });
    }

    /// <summary>
    /// Auth mode OAuth — default policy requires authentication only.
    /// </summary>
    private static void AddOAuthPolicies(IServiceCollection services)
    {
        // The scope requirements below can only succeed through this handler.
        services.AddScoped<IAuthorizationHandler, ScopeAuthorizationHandler>();

        services.AddAuthorization(options =>
        {
            var authenticated = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .Build();

            options.DefaultPolicy = authenticated;
            // Endpoints that name no policy need only a signed-in caller, with no scope check.
            options.FallbackPolicy = authenticated;

            // Tool-level policies with scope requirements
            options.AddPolicy("Policy.MonitorAgents.Read", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:monitoragents.read")));

            options.AddPolicy("Policy.MonitorViews.Read", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:monitorviews.read")));

            options.AddPolicy("Policy.Integrations.Read", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:integrations.read")));

            options.AddPolicy("Policy.Repository.Read", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:repository.read")));

            // Write and Delete carry their own scopes, so a token with only the repository read
            // scope does not satisfy them.
            options.AddPolicy("Policy.Repository.Write", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:repository.write")));

            options.AddPolicy("Policy.Repository.Delete", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:repository.delete")));

            options.AddPolicy("Policy.C4DiagramSets.Create", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:c4diagrams.create")));

            options.AddPolicy("Policy.C4DiagramSets.Modify", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:c4diagrams.modify")));

            options.AddPolicy("Policy.LogViews.Read", policy =>
                policy.RequireAuthenticatedUser()
                    .Requirements.Add(new ScopeRequirement("mcp:logviews.read")));

        });
    }

    /// <summary>
    /// Registers all known tool-level policy names with the given policy.
    /// Used by None and Windows modes where all policies resolve to the same requirement.
    /// </summary>
    private static void AddAllToolPolicies(AuthorizationOptions options, AuthorizationPolicy policy)
    {
        // These names must match the ones in AddOAuthPolicies; a name missing from either list is
        // unknown in that mode and throws when an endpoint using it is authorized.
        options.AddPolicy("Policy.MonitorAgents.Read", policy);
        options.AddPolicy("Policy.MonitorViews.Read", policy);
        options.AddPolicy("Policy.Integrations.Read", policy);
        options.AddPolicy("Policy.Repository.Read", policy);
        options.AddPolicy("Policy.Repository.Write", policy);
        options.AddPolicy("Policy.Repository.Delete", policy);
        options.AddPolicy("Policy.C4DiagramSets.Create", policy);
        options.AddPolicy("Policy.C4DiagramSets.Modify", policy);
        options.AddPolicy("Policy.LogViews.Read", policy);
    }
}
