using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Gallerel.Tests.WebClient;

/// <summary>
/// The web client as Program starts it, its "WebApiClient" pointed at a loopback stand-in Web API
/// that answers from <see cref="Answers"/> (path → status, Collection+JSON) and records each call.
/// With <c>signedIn</c> the Negotiate scheme signs every request in as "tester". The "WebApiClient" carries the
/// user (X-User, as the bearer token would); the stand-in refuses a call without it, as the Web API does.
/// </summary>
public sealed class WebClientHost : WebApplicationFactory<Gallerel.WebClientCore.Controllers.HomeController>
{
    public readonly ConcurrentDictionary<string, (int Status, string Json)> Answers = new(StringComparer.OrdinalIgnoreCase);
    public readonly ConcurrentQueue<string> Calls = new();
    private readonly WebApplication _api;
    private readonly bool _signedIn;

    public WebClientHost(bool signedIn = true)
    {
        _signedIn = signedIn;
        Answers["/api/settings"] = (200, Item("""{"CurrentUser":{"UserId":1,"Name":"tester","Roles":[{"RoleId":0,"Name":"Administrator"}]},"UserPermissions":[{"ObjectType":110,"Permitted":true},{"ObjectType":210,"Permitted":true},{"ObjectType":982,"Permitted":true},{"ObjectType":837,"Permitted":true},{"ObjectType":842,"Permitted":true}],"CustomerName":"Test","Environment":"Test"}"""));
        Answers["/api/settings/repository/permissions"] = (200, Item("""{"UserPermissions":[]}"""));
        Answers["/api/Settings/ActiveParts"] = (200, Items("""{"Key":"Log","Value":1}""", """{"Key":"Monitor","Value":1}""", """{"Key":"Repository","Value":1}"""));
        var b = WebApplication.CreateSlimBuilder();
        b.WebHost.UseUrls("http://127.0.0.1:0");
        _api = b.Build();
        _api.Run(async ctx =>
        {
            Calls.Enqueue(ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString);
            if (!ctx.Request.Headers.ContainsKey("X-User")) { ctx.Response.StatusCode = 401; return; }
            var (status, json) = Answers.TryGetValue(ctx.Request.Path, out var a) ? a : (200, Items());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            // An answer "base64:..." is a binary body (a message body as BodySafe sends it).
            if (json.StartsWith("base64:")) await ctx.Response.Body.WriteAsync(Convert.FromBase64String(json[7..]));
            else await ctx.Response.WriteAsync(json);
        });
        _api.StartAsync().GetAwaiter().GetResult();
        UseKestrel(0); // Negotiate sign-in needs Kestrel's connection features
        StartServer();
    }

    public static string Items(params string[] data) =>
        "{\"Collection\":{\"Version\":\"1.0\",\"Href\":\"\",\"Items\":[" + string.Join(",", data.Select(d => "{\"Data\":" + d + "}")) + "]}}";
    public static string Item(string data) => Items(data);
    public static string Error(int code, string message) =>
        "{\"Collection\":{\"Version\":\"1.0\",\"Href\":\"\",\"Error\":{\"Title\":\"Error\",\"Code\":\"" + code + "\",\"Message\":\"" + message + "\"}}}";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("services:gallerel-webapicore:http:0", _api.Urls.First());
        builder.ConfigureTestServices(services =>
        {
            services.AddHttpClient("WebApiClient", c => c.DefaultRequestHeaders.Add("X-User", "tester"));
            services.AddHttpClient("ApiConnectionManagerClient", c => c.DefaultRequestHeaders.Add("X-User", "tester"));
            // A cache of its own: LazyCache's default one is shared by the process, so another host's answers (its active parts) would stand here.
            services.AddSingleton<LazyCache.IAppCache>(new LazyCache.CachingService(new LazyCache.Providers.MemoryCacheProvider(new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()))));
            if (!_signedIn) return;
            // The configured Windows (Negotiate) scheme signs "tester" in, as Kerberos would.
            services.PostConfigure<AuthenticationOptions>(o => o.SchemeMap["Negotiate"].HandlerType = typeof(TestUser));
        });
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing) _api.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    private sealed class TestUser(IOptionsMonitor<AuthenticationSchemeOptions> o, ILoggerFactory l, UrlEncoder e) : AuthenticationHandler<AuthenticationSchemeOptions>(o, l, e)
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync() =>
            Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(
                new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "tester"), new Claim("name", "tester")], "Negotiate")), "Negotiate")));
    }
}
