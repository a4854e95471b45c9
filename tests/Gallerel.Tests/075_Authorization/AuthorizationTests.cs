/*
 * Starts small web apps on free loopback ports to test the Web API's authentication and
 * authorization setup. One app is a local identity provider that serves a discovery document and
 * its public RSA key. The other is an API wired with AddWebApiAuthentication, the authorization
 * policies, ClaimsUserHandler and AuthErrorStatusHandler. Tokens are signed here with the
 * provider's key, or with a foreign key or issuer, and the tests read only status codes.
 * ClaimsUserHandler turns the role claim into the current user or a product-key exception.
 * AuthErrorStatusHandler turns a forbidden result that carries an AuthErrorDto into that DTO's
 * status code, and the product-key test expects 426.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Claim = System.Security.Claims.Claim;
using Gallerel.Libraries.Authorization.Authentication;
using Gallerel.Libraries.Authorization.Authentication.Extensions;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebAPICore.Exceptions;

namespace Gallerel.Tests.Authorization;

// The app's part of the Gallerel handler: the current user from the token's claims, and its product key check.
public class ClaimsUserHandler(ScopedSettings scopedSettings, IHttpContextAccessor accessor) : GallerelAuthorizationHandlerBase(scopedSettings, accessor)
{
    /// <summary>
    /// Role unlicensed throws, no role gives no current user, admin maps to role id 0 and any other
    /// role to 5; whenever the method returns, the permission list is empty.
    /// </summary>
    protected override Task<Settings> GetSettingsAsync(AuthorizationHandlerContext context)
    {
        var role = context.User.FindFirst(ClaimTypes.Role)?.Value;
        if (role == "unlicensed") throw new ProductKeyInvalidException("The product key has expired.");
        var user = role is null ? null : new User { Name = context.User.Identity!.Name, Roles = [new Role { RoleId = role == "admin" ? 0 : 5 }] };
        return Task.FromResult(new Settings { CurrentUser = user, UserPermissions = [] });
    }
}

// As the apps do: a refusal carrying an AuthErrorDto answers with its status code.
public class AuthErrorStatusHandler : IAuthorizationMiddlewareResultHandler
{
    /// <summary>
    /// The framework's default handler, which gets every result this class does not rewrite.
    /// </summary>
    private readonly AuthorizationMiddlewareResultHandler _default = new();

    public Task HandleAsync(RequestDelegate next, HttpContext context, AuthorizationPolicy policy, PolicyAuthorizationResult result)
    {
        // Only the first failure reason is read, and its message is parsed as AuthErrorDto JSON; a
        // forbidden result whose message is not such JSON makes Deserialize throw.
        var reason = result.AuthorizationFailure?.FailureReasons.FirstOrDefault()?.Message;
        // Successes, challenges and refusals without a reason all go to the default handler.
        if (!result.Forbidden || reason is null) return _default.HandleAsync(next, context, policy, result);
        context.Response.StatusCode = JsonSerializer.Deserialize<AuthErrorDto>(reason)!.StatusCode;
        // The response ends with only the status code set, and next is not called.
        return Task.CompletedTask;
    }
}

public class AuthorizationTests
{
    /// <summary>
    /// One 2048-bit key is shared by the identity provider and Token, so tokens signed with it
    /// validate; a test passes a new key to make a token that does not.
    /// </summary>
    private static readonly RSA IdpKey = RSA.Create(2048);

    internal static async Task<WebApplication> StartAsync(WebApplicationBuilder builder, Action<WebApplication> map)
    {
        // Port 0 lets the system pick a free port, and after StartAsync app.Urls holds the bound
        // address that the tests connect to.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        map(app);
        await app.StartAsync();
        return app;
    }

    // The Web API as 075 sets it up, with the Administrator policy on /admin and the fallback policy elsewhere.
    private static async Task<WebApplication> StartApiAsync(string? discovery)
    {
        var builder = WebApplication.CreateBuilder();
        // A null discovery address leaves Windows authentication in place and a set one switches
        // to OAuth bearer tokens; the assertion below checks that the helper agrees.
        builder.Configuration["services:identity-provider-discovery-endpoint:http:0"] = discovery;
        // Metadata may be fetched over plain http from the local provider, and tokens must carry
        // the audience webapi.
        builder.Configuration["Authentication:RequireHttpsMetadata"] = "false";
        builder.Configuration["Authentication:Audiences:0"] = "webapi";
        await builder.AddWebApiAuthentication();
        builder.AddAuthorizationPolicies(webapi: true);
        builder.Services.AddHttpContextAccessor().AddScoped<ScopedSettings>().AddScoped<IAuthorizationHandler, ClaimsUserHandler>()
            .AddSingleton<IAuthorizationMiddlewareResultHandler, AuthErrorStatusHandler>();
        Assert.Equal(discovery is null ? GallerelAuthenticationType.Windows : GallerelAuthenticationType.OAuth,
            new AuthenticationTypeHelper(builder.Configuration).GetAuthenticationType());
        return await StartAsync(builder, app =>
        {
            app.MapGet("/admin", () => "admin area").RequireAuthorization("Administrator");
            app.MapGet("/me", (ClaimsPrincipal user) => user.Identity!.Name);
        });
    }

    // A local identity provider: its discovery document and the public half of its signing key.
    private static Task<WebApplication> StartIdpAsync() => StartAsync(WebApplication.CreateBuilder(), app =>
    {
        var key = IdpKey.ExportParameters(false);
        // The issuer is built from the request's host, so it equals the address the API was given
        // for fetching the discovery document.
        app.MapGet("/.well-known/openid-configuration", (HttpContext c) => Results.Json(new { issuer = Issuer(c), jwks_uri = Issuer(c) + "/jwks" }));
        // Publishes only the base64url-encoded modulus and exponent of the public key, under key
        // id idp.
        app.MapGet("/jwks", () => Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", kid = "idp", n = Base64UrlEncoder.Encode(key.Modulus), e = Base64UrlEncoder.Encode(key.Exponent) } } }));
    });

    private static string Issuer(HttpContext c) => $"http://{c.Request.Host}";

    /// <summary>
    /// Signs an RS256 token for the audience webapi, with name anna and the given role, valid for
    /// five minutes. The key id stays idp even with a foreign key, so only the signature check can
    /// reject such a token.
    /// </summary>
    private static string Token(string issuer, string role, RSA? key = null) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
        issuer, "webapi", [new Claim("name", "anna"), new Claim("role", role)], DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5),
        new SigningCredentials(new RsaSecurityKey(key ?? IdpKey) { KeyId = "idp" }, SecurityAlgorithms.RsaSha256)));

    private static async Task<HttpStatusCode> GetAsync(WebApplication api, string path, string? token = null)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api.Urls.First()) };
        // Without a token no Authorization header is sent.
        if (token is not null) http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return (await http.GetAsync(path)).StatusCode;
    }

    [Fact]
    public async Task Oidc_bearer_tokens_are_checked_against_the_idp_and_the_policy()
    {
        await using var idp = await StartIdpAsync();
        var issuer = idp.Urls.First();
        await using var api = await StartApiAsync(issuer + "/.well-known/openid-configuration");

        Assert.Equal(HttpStatusCode.Unauthorized, await GetAsync(api, "/me"));
        Assert.Equal(HttpStatusCode.Unauthorized, await GetAsync(api, "/admin"));
        // A token signed with another key and a token from another issuer are both rejected as
        // unauthenticated (401), not as forbidden.
        Assert.Equal(HttpStatusCode.Unauthorized, await GetAsync(api, "/admin", Token(issuer, "admin", RSA.Create(2048))));
        Assert.Equal(HttpStatusCode.Unauthorized, await GetAsync(api, "/admin", Token("http://elsewhere", "admin")));
        Assert.Equal(HttpStatusCode.OK, await GetAsync(api, "/me", Token(issuer, "user")));
        // A valid token with role user passes authentication but fails the Administrator policy,
        // which gives 403; role admin passes it.
        Assert.Equal(HttpStatusCode.Forbidden, await GetAsync(api, "/admin", Token(issuer, "user")));
        Assert.Equal(HttpStatusCode.OK, await GetAsync(api, "/admin", Token(issuer, "admin")));
    }

    [Fact]
    public async Task A_product_key_failure_answers_426()
    {
        await using var idp = await StartIdpAsync();
        var issuer = idp.Urls.First();
        await using var api = await StartApiAsync(issuer + "/.well-known/openid-configuration");

        // Role unlicensed makes ClaimsUserHandler throw ProductKeyInvalidException, and the answer
        // is 426 Upgrade Required rather than 403.
        Assert.Equal(HttpStatusCode.UpgradeRequired, await GetAsync(api, "/admin", Token(issuer, "unlicensed")));
    }

    [Fact]
    public async Task Without_an_idp_address_negotiate_is_the_default_and_challenges()
    {
        await using var api = await StartApiAsync(null);
        using var http = new HttpClient { BaseAddress = new Uri(api.Urls.First()) };

        var response = await http.GetAsync("/me");
        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        // With no identity provider configured, an anonymous request gets a single Negotiate
        // challenge.
        Assert.Equal("Negotiate", response.Headers.WwwAuthenticate.Single().Scheme);
    }
}
