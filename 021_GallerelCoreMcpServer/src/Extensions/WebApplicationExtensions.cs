using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Core.McpServer.Authorization;
using Gallerel.Core.McpServer.Models.Options;

namespace Gallerel.Core.McpServer.Extensions;

/// <summary>
/// Extension methods for configuring the MCP server middleware pipeline and endpoints.
/// </summary>
public static class WebApplicationExtensions
{
    /// <summary>
    /// Configures the application middleware pipeline based on the authentication mode.
    /// </summary>
    public static WebApplication UseAppPipeline(this WebApplication app, AuthMode authMode)
    {
        // Mapped before CORS and HTTPS redirection are added to the pipeline.
        app.MapDefaultEndpoints();

        // CORS (must be before authentication/authorization)
        app.UseCors();

        // Only redirect to HTTPS outside development
        if (!app.Environment.IsDevelopment())
        {
            app.UseHttpsRedirection();
        }

        // For OAuth/step-up, applies IIS-style WWW-Authenticate scope filtering and
        // the MCP endpoint marker used by the reactive step-up middleware.
        if (authMode == AuthMode.OAuth)
        {
            // Registered before UseAuthentication so its OnStarting callback is in place before
            // any challenge is issued.
            UseMcpChallengeScope(app);
        }

        // Authentication (Windows or OAuth)
        if (authMode is AuthMode.Windows or AuthMode.OAuth)
        {
            // In None mode no authentication middleware runs. UseAuthorization below still runs,
            // but the /mcp endpoint carries no authorization requirement in that mode.
            app.UseAuthentication();
        }

        app.UseAuthorization();

        // For OAuth, adds the reactive step-up middleware.
        if (authMode == AuthMode.OAuth)
        {
            // Runs after authorization, so it only sees requests that passed the authorization
            // middleware.
            app.UseMiddleware<McpStepUpMiddleware>();
        }

        // Log authentication mode (after loggers are initialized)
        var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Startup");
        
        switch (authMode)
        {
            case AuthMode.Windows:
                logger.LogInformation("MCP server authentication mode: Windows (Negotiate/Kerberos)");
                break;
            case AuthMode.OAuth:
                logger.LogInformation("MCP server authentication mode: OAuth 2.0 (JWT Bearer)");

                // The "account" audience is stamped by Keycloak into nearly every token.
                // Any entry equal to it turns the audience gate into a no-op.
                var configuredAudiences = app.Services.GetRequiredService<IOptions<AuthenticationOptions>>().Value.Audiences;
                // Only checked in OAuth mode. Windows and None never read
                // Authentication:Audiences.
                if (AudienceGuard.ContainsKeycloakAccountAudience(configuredAudiences))
                {
                    // This is only a warning. Startup continues, and tokens carrying that audience
                    // are still accepted.
                    logger.LogWarning(
                        "Authentication:Audiences contains '{Audience}'. Keycloak stamps that audience into nearly every " +
                        "token, so any token from the realm would be accepted by this MCP server. " +
                        "Remove it and keep only this server's own audience.",
                        "account");
                }
                break;
            case AuthMode.None:
                logger.LogWarning("Authentication is DISABLED — MCP server is running without authentication. " +
                    "Configure 'services:identity-provider-discovery-endpoint' to enable OAuth, " +
                    "or deploy on IIS for Windows authentication.");
                break;
        }

        return app;
    }

    /// <summary>
    /// Adds middleware that, for endpoints marked as MCP endpoints, rewrites the
    /// "scope" of the Bearer challenge on 401 responses to the qualified basic scopes.
    /// </summary>
    private static void UseMcpChallengeScope(WebApplication app)
    {
        // Computed once when the pipeline is built, not per request, so a change to
        // Authentication:ScopePrefix takes effect only after a restart.
        var basicScopes = OAuthScopes.Qualify(OAuthScopes.Basic, app.Configuration["Authentication:ScopePrefix"]);

        app.Use((HttpContext context, RequestDelegate next) =>
        {
            // Reads endpoint metadata, so this must run after routing has selected an endpoint.
            // Requests to unmarked endpoints pass through unchanged.
            if (context.GetEndpoint()?.Metadata.GetMetadata<McpOAuthEndpointMetadata>() is not null)
            {
                // The header can only be rewritten before the response starts. OnStarting runs
                // after authentication has written its challenge, so the rewrite sees the final
                // header.
                context.Response.OnStarting(() =>
                {
                    if (context.Response.StatusCode == StatusCodes.Status401Unauthorized)
                    {
                        // Only Bearer challenges get the scope replaced. Other schemes and null
                        // entries are kept as they are, and the order of the values is preserved.
                        context.Response.Headers.WWWAuthenticate = context.Response.Headers.WWWAuthenticate
                            .Select(value => value is not null && value.StartsWith("Bearer", StringComparison.Ordinal)
                                ? BearerChallenge.WithScope(value, basicScopes)
                                : value)
                            .ToArray();
                    }

                    return Task.CompletedTask;
                });
            }

            return next(context);
        });
    }

    /// <summary>
    /// Maps health check endpoints for liveness and readiness probes.
    /// </summary>
    public static IEndpointRouteBuilder MapHealthEndpoints(this IEndpointRouteBuilder app, IHostEnvironment environment)
    {
        // Liveness — is the process alive? (always returns 200 if the app is running)
        app.MapHealthChecks("/IsAlive", new HealthCheckOptions
        {
            Predicate = r => r.Tags.Contains("live"),
            ResponseWriter = async (context, report) =>
            {
                context.Response.ContentType = "application/json";
                // The body is the bare JSON literal true or false. Degraded counts as false, and
                // the status code still comes from the health-check middleware.
                var result = report.Status == HealthStatus.Healthy ? "true" : "false";
                await context.Response.WriteAsync(result);
            }
        }).AllowAnonymous();

        // Readiness — are all dependencies reachable? (DB, Identity Server, etc.)
        // Mapped only outside development.
        if (!environment.IsDevelopment())
        {
            // Runs every registered check, with no tag filter.
            app.MapHealthChecks("/health", new HealthCheckOptions
            {
                Predicate = _ => true,
                ResponseWriter = WriteHealthResponse
            }).AllowAnonymous();
        }

        return app;
    }

    /// <summary>
    /// Custom health response writer that outputs a JSON object with overall status and individual check results.
    /// </summary>
    private static async Task WriteHealthResponse(HttpContext context, HealthReport report)
    {
        context.Response.ContentType = "application/json";

        var result = new
        {
            status = report.Status.ToString(),
            checks = report.Entries.Select(e => new
            {
                name = e.Key,
                status = e.Value.Status.ToString(),
                description = e.Value.Description,
                data = e.Value.Data.Count > 0 ? e.Value.Data : null
            })
        };

        await context.Response.WriteAsJsonAsync(result);
    }

    /// <summary>
    /// Maps MCP endpoint, optionally with Windows or OAuth authentication.
    /// </summary>
    /// <param name="app">The endpoint route builder.</param>
    /// <param name="authMode">The authentication mode.</param>
    public static IEndpointRouteBuilder MapMcpProtected(this IEndpointRouteBuilder app, AuthMode authMode)
    {
        // RequireCors with no policy name uses the default CORS policy, which must be registered
        // for this to have effect.
        var mcpEndpoint = app.MapMcp("/mcp").RequireCors();
        if (authMode is AuthMode.Windows or AuthMode.OAuth)
        {
            mcpEndpoint.RequireAuthorization();
        }

        // Marker for middleware: this endpoint speaks the MCP OAuth protocol and gets
        // its WWW-Authenticate challenge scope rewritten (see above).
        if (authMode == AuthMode.OAuth)
        {
            // Without this marker, UseMcpChallengeScope leaves the 401 challenge of this endpoint
            // untouched.
            mcpEndpoint.WithMetadata(new McpOAuthEndpointMetadata());
        }

        return app;
    }
}
