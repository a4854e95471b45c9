// Start of the web client: service defaults, sign-in (075), policies, the Web API client and the
// part's own registrations; MVC views, Blazor components and the assistant's SignalR hub.
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Authorization.Authentication.Extensions;
using Gallerel.Libraries.Authorization.Authentication.HttpHandlers;
using Gallerel.ServiceDefaults.Constants;
using Gallerel.WebClientCore.Authorization;
using Gallerel.WebClientCore.Controllers;
using Gallerel.WebClientCore.DependencyInjection;
using Gallerel.WebClientCore.Hubs;
using Gallerel.WebClientCore.Infrastructure;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.SettingsModel;
using Microsoft.AspNetCore.Rewrite;

var builder = WebApplication.CreateBuilder(args);
// Blazor's _framework/blazor.server.js is a static web asset of the build (the Mapify modal's), served from there in
// every environment, not only in Development; a published site has it in wwwroot.
builder.WebHost.UseStaticWebAssets();

builder.AddServiceDefaults();
builder.Services.Configure<AuthenticationSettingsModel>(builder.Configuration.GetSection("Authentication"));
builder.Services.Configure<ServicesSettingsModel>(builder.Configuration);
builder.Services.Configure<BrandingSettingsModel>(builder.Configuration.GetSection("Branding"));
builder.Services.Configure<McpSettingsModel>(builder.Configuration.GetSection("Mcp"));
builder.Services.AddHttpContextAccessor();

builder.AddWebClientAuthentication();
builder.AddGallerelAuthorization();

// "WebApiClient": the Web API at services:gallerel-webapicore:http:0 (service discovery), with the
// user's token when an identity provider signs in, else the process's Windows credentials.
var webApiClient = builder.Services.AddHttpClient("WebApiClient", client => client.BaseAddress = ProjectConstants.WebApiCore.BaseAddressUri);
if (string.IsNullOrWhiteSpace(builder.Configuration["services:identity-provider-discovery-endpoint:http:0"]))
    webApiClient.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler { UseDefaultCredentials = true, UseProxy = false });
else
    webApiClient.AddHttpMessageHandler<BearerTokenHandler>();
builder.Services.AddTransient<BearerTokenHandler>();

builder.AddGallerelWebClientCoreServices();
builder.Services.AddScoped<DownloadHandler>();
builder.Services.AddScoped<ArticleSecurityPolicyService>();
builder.AddMcpChatServices();
builder.AddWebOptimizer();
builder.Services.AddControllersWithViews().AddNewtonsoftJson();
builder.Services.AddServerSideBlazor();
// An exception a request leaves unhandled goes to the Error page with the Web API's status (404, 426 ...).
builder.Services.AddExceptionHandler<GlobalExceptionHandler>();
builder.Services.AddProblemDetails();

var app = builder.Build();

app.UseExceptionHandler();
// Blazor's list of its script initializers, its import of the Mapify modal's module and the modal's icon address are
// relative to the page: on a nested page (/Repository/Contracts) they are asked for beside it, and are answered from the
// site's root (the hub's address is set where the layout starts Blazor).
// Mermaid's icons (a picked icon's image, a diagram's node icons, Mermaid's logo) are the files copy-libs.js writes under
// lib/icons/mermaid: api/icons/mermaid/<set>/<name>.svg, and icons/resolve of a Mermaid reference (icons/mermaid/...).
app.UseRewriter(new RewriteOptions().AddRewrite(@"^.+?/(_blazor/initializers|js/gallerel/mapifyModal\.js|api/icons/resolve)$", "$1", skipRemainingRules: false)
    .AddRewrite(@"^api/icons/mermaid/(.+)$", "lib/icons/mermaid/$1", skipRemainingRules: true)
    .Add(context =>
    {
        var request = context.HttpContext.Request;
        if (request.Path == "/api/icons/resolve" && string.Equals(request.Query["source"], "mermaid", StringComparison.OrdinalIgnoreCase))
            request.Path = "/lib/" + request.Query["reference"];
    }));
app.UseWebOptimizer();
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();

app.MapDefaultEndpoints();
// A set's address (the Web API's generation answer, the Mermaid modal's parent-set link) opens the set's page, before the
// default route takes it for the list of all sets.
app.MapControllerRoute("c4DiagramSet", "{controller}/C4DiagramSets/{id:int}", new { action = "C4DiagramSetDetail" }, new { controller = "Repository|Admin" });
// So does a component type's (its name in the Component Types list).
app.MapControllerRoute("componentType", "Repository/ComponentTypes/{id:int}", new { controller = "Repository", action = "ComponentTypeDetail" });
// A repository list's Add (/Repository/{item}/add, HtmlExtensions.GetUrl) opens the item's new form, before the default
// route takes "add" for an id.
app.MapControllerRoute("repositoryAdd", "Repository/{item}/add", new { controller = "Repository", action = "ItemEdit" });
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
// The addresses the pages link to beside the default route: a repository list row's edit icon, and a C4 diagram in a set.
app.MapControllerRoute("repositoryEdit", "Repository/{item}/{id}/Edit", new { controller = "Repository", action = "Edit" });
app.MapControllerRoute("c4Diagram", "{controller}/C4DiagramSets/{setId}/Diagrams/{id}", new { action = "C4DiagramDetail" }, new { controller = "Repository|Admin" });
app.MapControllerRoute("c4DiagramDesign", "{controller}/C4DiagramSets/{setId}/Diagrams/{id}/design", new { action = "C4DiagramDesign" }, new { controller = "Repository|Admin" });
app.MapBlazorHub();
app.MapHub<McpChatHub>("/hubs/mcpchat");

app.Run();
