/*
 * Chooses one of three authorization setups from AuthMode. None and Windows pass a single policy
 * to AddAllToolPolicies, which registers every tool policy name against that same instance. OAuth
 * instead gives each name its own scope requirement on top of authentication. The nine policy
 * names are written out in both AddAllToolPolicies and AddOAuthPolicies and must stay identical: a
 * name requested by a tool but missing in the active mode makes authorization throw when that
 * policy is looked up.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Core.McpServer.Models.Options;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Registers authorization policies based on the active <see cref="AuthMode"/>.
/// None = permissive (no auth), Windows = authenticated user on the allow-list, OAuth = scope-based policies.
/// </summary>
public static class AuthorizationServiceExtensions
{
    public static IServiceCollection AddMcpAuthorization(this IServiceCollection services, AuthMode authMode)
    {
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
                // An AuthMode value outside the three handled cases, such as an out-of-range cast
                // integer, throws at startup instead of leaving authorization unconfigured.
                throw new ArgumentOutOfRangeException(nameof(authMode), authMode, $"Unsupported auth mode: {authMode}");
        }

        return services;
    }

    /// <summary>No auth — permissive policy that grants access to everything.</summary>
    private static void AddPermissivePolicies(IServiceCollection services)
    {
        services.AddAuthorization(options =>
        {
            // Override the framework default policies (RequireAuthenticatedUser) with permissive ones
            // since there is no auth scheme registered for None mode.
            var permissive = new AuthorizationPolicyBuilder()
                .RequireAssertion(_ => true)
                .Build();

            options.DefaultPolicy = permissive;
            // With no fallback policy, endpoints that carry no authorization metadata are not
            // checked at all.
            options.FallbackPolicy = null; // Disable the framework default entirely

            AddAllToolPolicies(options, permissive);
        });
    }

    /// <summary>Windows Authentication + identity allow-list.</summary>
    private static void AddWindowsPolicies(IServiceCollection services)
    {
        // The allow-list handler is only registered in Windows mode, so AllowedUserRequirement is
        // never evaluated in the other modes.
        services.AddScoped<IAuthorizationHandler, AllowedUserAuthorizationHandler>();

        services.AddAuthorization(options =>
        {
            var policy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddRequirements(new AllowedUserRequirement())
                .Build();

            options.DefaultPolicy = policy;
            // Because the fallback is the same allow-list policy, endpoints without metadata also
            // need an allowed Windows user.
            options.FallbackPolicy = policy; // All endpoints require auth unless explicitly [AllowAnonymous]

            AddAllToolPolicies(options, policy);
        });
    }

    /// <summary>OAuth: authenticated user + scope policies.</summary>
    private static void AddOAuthPolicies(IServiceCollection services)
    {
        // The scope handler is only registered in OAuth mode; the ScopeRequirement instances below
        // rely on it being present.
        services.AddScoped<IAuthorizationHandler, ScopeAuthorizationHandler>();

        services.AddAuthorization(options =>
        {
            // Default and fallback require only authentication; a scope is demanded only where a
            // tool names one of the policies below.
            var policy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .Build();

            options.DefaultPolicy = policy;
            options.FallbackPolicy = policy;

            // Each named policy pairs authentication with exactly one scope string; the scope
            // names do not always mirror the policy names, e.g. Policy.C4DiagramSets.Create
            // requires "mcp:c4diagrams.create".
            options.AddPolicy("Policy.MonitorAgents.Read", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:monitoragents.read")));

            options.AddPolicy("Policy.MonitorViews.Read", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:monitorviews.read")));

            options.AddPolicy("Policy.Integrations.Read", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:integrations.read")));

            options.AddPolicy("Policy.Repository.Read", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:repository.read")));

            options.AddPolicy("Policy.Repository.Write", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:repository.write")));

            // Repository Delete: separate scope from Repository.Write.
            options.AddPolicy("Policy.Repository.Delete", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:repository.delete")));

            options.AddPolicy("Policy.C4DiagramSets.Create", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:c4diagrams.create")));

            options.AddPolicy("Policy.C4DiagramSets.Modify", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:c4diagrams.modify")));

            options.AddPolicy("Policy.LogViews.Read", policy => policy
                .RequireAuthenticatedUser()
                .Requirements.Add(new ScopeRequirement("mcp:logviews.read")));
        });
    }

    /// <summary>
    /// Every name maps to the same policy object, so in None and Windows modes read, write and
    /// delete tools are authorized identically.
    /// </summary>
    private static void AddAllToolPolicies(AuthorizationOptions options, AuthorizationPolicy policy)
    {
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
