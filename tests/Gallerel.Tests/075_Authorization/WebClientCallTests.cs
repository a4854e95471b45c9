/*
 * Runs the Web Client's outgoing HTTP handlers against small in-process servers. The first test
 * wires BearerTokenHandler to a cookie-signed-in user whose stored access token has expired and
 * checks, through an echo endpoint, which bearer token reaches the API. The second reads a file
 * through GetDataService, and the third puts IdpTokenHandler in front of a call that cannot
 * connect.
 */
using System.Globalization;
using System.Net;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Authorization.Authentication.HttpHandlers;
using Gallerel.Libraries.Authorization.Authentication.HttpHandlers.LogApi;
using Gallerel.Libraries.Authorization.Services;

namespace Gallerel.Tests.Authorization;

// The Web Client's calls to the Web API: the bearer token it sends and the files it downloads.
public class WebClientCallTests
{
    [Fact]
    public async Task An_expired_access_token_is_refreshed_when_the_provider_answers_without_an_id_token()
    {
        // The identity provider answers the refresh-token grant without an id_token; /echo stands for the Web API.
        await using var idp = await AuthorizationTests.StartAsync(WebApplication.CreateBuilder(), app =>
        {
            // Discovery names this same server as issuer and token endpoint, so the refresh grant
            // is posted back here.
            app.MapGet("/.well-known/openid-configuration", (HttpContext c) => Results.Json(new { issuer = $"http://{c.Request.Host}", token_endpoint = $"http://{c.Request.Host}/token" }));
            // The token answer carries no id_token, and its new access token is the one the echo
            // must show.
            app.MapPost("/token", () => Results.Json(new { access_token = "access-2", expires_in = 3600, refresh_token = "refresh-2" }));
            // Echoes the Authorization header it received, so the test sees exactly what the
            // handler sent.
            app.MapGet("/echo", (HttpContext c) => c.Request.Headers.Authorization.ToString());
        });
        var idpUrl = idp.Urls.First();

        var builder = WebApplication.CreateBuilder();
        // The discovery URL comes from this configuration key, which ServicesSettingsModel is
        // bound to below.
        builder.Configuration["services:identity-provider-discovery-endpoint:http:0"] = idpUrl + "/.well-known/openid-configuration";
        builder.Configuration["Authentication:ClientId"] = "webclient";
        builder.Configuration["Authentication:ClientSecret"] = "secret";
        // The identity provider is plain HTTP, so metadata over HTTPS is not required here.
        builder.Configuration["Authentication:RequireHttpsMetadata"] = "false";
        builder.Services.Configure<AuthenticationSettingsModel>(builder.Configuration.GetSection("Authentication"));
        builder.Services.Configure<ServicesSettingsModel>(builder.Configuration);
        builder.Services.AddHttpContextAccessor().AddTransient<BearerTokenHandler>();
        // The named client targets the identity provider's server, whose /echo stands for the API,
        // and sends every request through BearerTokenHandler.
        builder.Services.AddHttpClient("api", c => c.BaseAddress = new Uri(idpUrl)).AddHttpMessageHandler<BearerTokenHandler>();
        builder.Services.AddAuthentication("Cookies").AddCookie("Cookies");
        await using var web = await AuthorizationTests.StartAsync(builder, app =>
        {
            // A signed-in user whose access token expired a minute ago.
            app.MapGet("/signin", (HttpContext c) =>
            {
                var properties = new AuthenticationProperties();
                // An expires_at one minute in the past, in round-trip format, makes the stored
                // access token stale, so the handler has to refresh before the call.
                properties.StoreTokens([
                    new AuthenticationToken { Name = "id_token", Value = "id-1" },
                    new AuthenticationToken { Name = "access_token", Value = "access-1" },
                    new AuthenticationToken { Name = "refresh_token", Value = "refresh-1" },
                    new AuthenticationToken { Name = "expires_at", Value = DateTime.UtcNow.AddMinutes(-1).ToString("o", CultureInfo.InvariantCulture) }
                ]);
                return c.SignInAsync("Cookies", new ClaimsPrincipal(new ClaimsIdentity([new Claim("name", "anna")], "Cookies")), properties);
            });
            app.MapGet("/call", (IHttpClientFactory factory) => factory.CreateClient("api").GetStringAsync("/echo"));
        });

        // The cookie container keeps the sign-in cookie between /signin and /call, so /call runs
        // as the signed-in user.
        using var browser = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(web.Urls.First()) };
        (await browser.GetAsync("/signin")).EnsureSuccessStatusCode();
        // Seeing Bearer access-1 here would mean the expired token was sent without a refresh.
        Assert.Equal("Bearer access-2", await browser.GetStringAsync("/call"));
    }

    [Fact]
    public async Task A_download_keeps_the_file_name_the_web_api_gives_it()
    {
        await using var api = await AuthorizationTests.StartAsync(WebApplication.CreateBuilder(), app =>
            app.MapGet("/body", () => Results.File(Encoding.UTF8.GetBytes("<order/>"), "text/xml", "order.xml")));
        var services = new ServiceCollection().AddLogging();
        services.AddHttpClient(HttpClientNames.WebApiClient, c => c.BaseAddress = new Uri(api.Urls.First()));
        using var provider = services.BuildServiceProvider();
        // No request is in progress, so this HttpContextAccessor has no context.
        var getDataService = new GetDataService(provider.GetRequiredService<ILogger<GetDataService>>(), provider.GetRequiredService<IHttpClientFactory>(), new HttpContextAccessor());

        var (contentType, fileName, _, stream) = await getDataService.GetDataAsStreamAsync("/body");

        Assert.Equal("text/xml", contentType);
        Assert.Equal("order.xml", fileName);
        Assert.Equal("<order/>", await new StreamReader(stream).ReadToEndAsync());
    }

    [Fact]
    public async Task A_log_api_call_that_fails_after_the_idp_token_keeps_its_own_error()
    {
        await using var idp = await AuthorizationTests.StartAsync(WebApplication.CreateBuilder(), app =>
            app.MapPost("/token", () => Results.Json(new { access_token = "access-1", expires_in = 3600, token_type = "Bearer" })));
        var services = new ServiceCollection().AddHttpContextAccessor();
        services.Configure<AuthenticationSettingsModel>(o => { o.ClientId = "logapi-client"; o.ClientSecret = "secret"; });
        // This configuration and the client settings above are what the test supplies for
        // IdpTokenHandler's token request.
        services.AddSingleton(new OpenIdConnectConfiguration { TokenEndpoint = idp.Urls.First() + "/token" }).AddTransient<IdpTokenHandler>();
        services.AddHttpClient("logapi").AddHttpMessageHandler<IdpTokenHandler>();
        using var provider = services.BuildServiceProvider();

        // Nothing listens on port 1, so the Log Api call itself fails.
        await Assert.ThrowsAsync<HttpRequestException>(() => provider.GetRequiredService<IHttpClientFactory>().CreateClient("logapi").GetAsync("http://127.0.0.1:1/events"));
    }
}
