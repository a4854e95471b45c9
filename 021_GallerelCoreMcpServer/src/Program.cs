/*
 * Configures and starts the MCP server as an ASP.NET Core web host. It first chooses an
 * authentication mode, Windows Negotiate or OAuth bearer tokens, and that choice flows into the
 * authorization, pipeline and endpoint-mapping calls. It then registers a SQL Server context
 * factory, every feature's services, and the tool registry and secret redaction used by the MCP
 * request filters. The filters shape the tool list and screen each tool call and its result.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.AspNetCore.Authentication;

using Gallerel.Core.McpServer.Authorization;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Configuration;
using Gallerel.Core.McpServer.Data;
using Gallerel.Core.McpServer.Extensions;
using Gallerel.Core.McpServer.Features.Applications;
using Gallerel.Core.McpServer.Features.ArticleExport;
using Gallerel.Core.McpServer.Features.Articles;
using Gallerel.Core.McpServer.Features.BizTalk;
using Gallerel.Core.McpServer.Features.Bpms;
using Gallerel.Core.McpServer.Features.C4DiagramAssistance;
using Gallerel.Core.McpServer.Features.C4DiagramCrud;
using Gallerel.Core.McpServer.Features.Categories;
using Gallerel.Core.McpServer.Features.Contracts;
using Gallerel.Core.McpServer.Features.CustomFields;
using Gallerel.Core.McpServer.Features.CustomMetadata;
using Gallerel.Core.McpServer.Features.DocumentationGeneration;
using Gallerel.Core.McpServer.Features.DocumentationHealth;
using Gallerel.Core.McpServer.Features.DocumentProfiles;
using Gallerel.Core.McpServer.Features.Domains;
using Gallerel.Core.McpServer.Features.EndPoints;
using Gallerel.Core.McpServer.Features.Health;
using Gallerel.Core.McpServer.Features.Integrations;
using Gallerel.Core.McpServer.Features.LogEvents;
using Gallerel.Core.McpServer.Features.LogViews;
using Gallerel.Core.McpServer.Features.MessageTypes;
using Gallerel.Core.McpServer.Features.MonitorViews;
using Gallerel.Core.McpServer.Features.Recommendations;
using Gallerel.Core.McpServer.Features.Resources;
using Gallerel.Core.McpServer.Features.Services;
using Gallerel.Core.McpServer.Features.Sources;
using Gallerel.Core.McpServer.Features.Systems;
using Gallerel.Core.McpServer.Models.Options;
using Gallerel.Core.McpServer.Tools;

var builder = WebApplication.CreateBuilder(args);
builder.AddServiceDefaults();

// OAuth when an identity provider's discovery document is set, else Windows sign-in;
// Authentication:AuthMode overrides both.
var discovery = builder.Configuration[ConfigKeys.Services.IdentityProviderDiscoveryEndpoint];
// An explicit Authentication:AuthMode setting wins. Otherwise an empty or whitespace discovery
// endpoint gives Windows, and any other value gives OAuth.
var authMode = builder.Configuration.GetValue<AuthMode?>("Authentication:AuthMode")
    ?? (string.IsNullOrWhiteSpace(discovery) ? AuthMode.Windows : AuthMode.OAuth);
// The section is bound here as well so its values can be read during startup. The next line
// registers the same section for classes that take the options through dependency injection.
var authentication = builder.Configuration.GetSection(ConfigKeys.Authentication.Section).Get<AuthenticationOptions>() ?? new();
builder.Services.Configure<AuthenticationOptions>(builder.Configuration.GetSection(ConfigKeys.Authentication.Section));

if (authMode == AuthMode.Windows)
{
    builder.Services.AddAuthentication(NegotiateDefaults.AuthenticationScheme).AddNegotiate();
}
else if (authMode == AuthMode.OAuth)
{
    builder.Services.AddAuthentication(options =>
        {
            options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
            // Tokens are validated by the JWT bearer handler, but a challenge goes through the MCP
            // scheme configured by AddMcp below, which publishes the resource metadata.
            options.DefaultChallengeScheme = McpAuthenticationDefaults.AuthenticationScheme;
        })
        .AddJwtBearer(options =>
        {
            options.MetadataAddress = discovery!;
            options.RequireHttpsMetadata = authentication.RequireHttpsMetadata;
            // Audience checking is switched on only when at least one audience is configured; with
            // an empty Audiences array any audience is accepted.
            options.TokenValidationParameters.ValidateAudience = authentication.Audiences.Length > 0;
            options.TokenValidationParameters.ValidAudiences = authentication.Audiences;
        })
        .AddMcp(options => options.ResourceMetadata = new()
        {
            Resource = builder.Configuration[ConfigKeys.Mcp.ResourceUrl],
            AuthorizationServers = { discovery!.Replace("/.well-known/openid-configuration", "") },
            ScopesSupported = [.. OAuthScopes.Qualify(OAuthScopes.Basic, authentication.ScopePrefix)],
        });
    // Registered only in OAuth mode, so nothing may require ToolScopeCatalog when the server runs
    // with Windows sign-in.
    builder.Services.AddSingleton<ToolScopeCatalog>();
}

builder.Services.AddMcpAuthorization(authMode);
builder.Services.AddCors();

builder.Services.AddConfigDatabaseManagers();
// The connection string comes from the ConfigDatabaseConnection service rather than straight from
// configuration.
builder.Services.AddDbContextFactory<AppDbContext>((sp, options) =>
    options.UseSqlServer(sp.GetRequiredService<ConfigDatabaseConnection>().GetConnectionString()));

// Only the C4 diagram, documentation health and recommendation features receive the configuration;
// the rest register without it.
builder.Services
    .AddApplicationFeature()
    .AddArticleExportFeature()
    .AddArticleFeature()
    .AddBizTalkFeature()
    .AddBpmFeature()
    .AddC4DiagramAssistanceFeature(builder.Configuration)
    .AddC4DiagramCrudFeature(builder.Configuration)
    .AddCategoryFeature()
    .AddContractFeature()
    .AddCustomFieldFeature()
    .AddCustomMetadataFeature()
    .AddDocumentationGenerationFeature()
    .AddDocumentationHealthFeature(builder.Configuration)
    .AddDocumentProfileFeature()
    .AddDomainFeature()
    .AddEndPointFeature()
    .AddHealthFeature()
    .AddIntegrationFeature()
    .AddLogEventFeature()
    .AddLogViewFeature()
    .AddMessageTypeFeature()
    .AddMonitorViewFeature()
    .AddRecommendationFeature(builder.Configuration)
    .AddResourceFeature()
    .AddServiceFeature()
    .AddSourceFeature()
    .AddSystemFeature();

builder.Services.AddSingleton<ToolGroupRegistry>();
builder.Services.AddSingleton<SecretRedaction>();
builder.Services.AddMcpServer()
    .WithHttpTransport()
    .AddAuthorizationFilters()
    .WithRequestFilters(filters => filters
        .AddListToolsFilter(next => async (request, ct) =>
        {
            // The registry is a singleton, so every list request shares it, and it is stamped
            // before Shape reads it.
            var registry = request.Services!.GetRequiredService<ToolGroupRegistry>();
            registry.EnsureStamped();
            // The full tool list from the rest of the pipeline is produced first, then reshaped
            // against the registry before it reaches the client.
            return ToolListFilter.Shape(await next(request, ct), registry);
        })
        .AddCallToolFilter(ToolRefusal.Filter)
        .AddCallToolFilter(SecretRedaction.Filter));

var app = builder.Build();
// The same authMode is passed to the pipeline and the MCP mapping so that they match the
// authentication scheme registered above.
app.UseAppPipeline(authMode);
app.MapHealthEndpoints(app.Environment);
app.MapMcpProtected(authMode);
app.Run();
