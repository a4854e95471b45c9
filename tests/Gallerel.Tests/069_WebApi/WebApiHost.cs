using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebAPICore.Authorization;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.Tests.WebApi;

// Stands in for the user lookup in the config database: a request carrying X-Test-User is an administrator.
public class TestUserHandler(ScopedSettings scopedSettings, IHttpContextAccessor accessor) : GallerelAuthorizationHandlerBase(scopedSettings, accessor)
{
    protected override Task<Settings> GetSettingsAsync(AuthorizationHandlerContext context) =>
        Task.FromResult(accessor.HttpContext!.Request.Headers.TryGetValue("X-Test-User", out var name)
            ? new Settings { CurrentUser = new User { Name = name, Roles = [new Role { RoleId = 0 }] }, UserPermissions = [] }
            : null!);
}

// The Web API started through its Program.cs, with GallerelConfig pointing at a local port that counts SqlClient's connections.
public class WebApiHost : WebApplicationFactory<ProductKeyFilter>
{
    private int connections;
    private readonly TcpListener sql = new(IPAddress.Loopback, 0);

    public WebApiHost() : this(Folder()) { }

    private WebApiHost(string folder)
    {
        Environment.SetEnvironmentVariable("ASPNETCORE_TEST_CONTENTROOT_GALLEREL_WEBAPICORE", folder);
        UseKestrel(0); // Negotiate, the configured authentication, needs Kestrel
        sql.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                using var client = await sql.AcceptTcpClientAsync();
                Interlocked.Increment(ref connections);
            }
        });
    }

    public int SqlConnections => connections;

    // A copy of the shipped appsettings.json, so the certificate the start creates lands in a temporary folder.
    private static string Folder([CallerFilePath] string file = "")
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Path.Combine(Path.GetDirectoryName(file)!, "../../../069_GallerelWebApiCore/appsettings.json"), Path.Combine(folder, "appsettings.json"));
        return folder;
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseEnvironment("Production"); // as dotnet run starts it
        builder.UseSetting("ConnectionStrings:GallerelConfig",
            $"Server=127.0.0.1,{((IPEndPoint)sql.LocalEndpoint).Port};Database=Gallerel_Config;User Id=gallerel;Password=gallerel;TrustServerCertificate=True;Connect Timeout=2;Pooling=false");
        builder.ConfigureTestServices(services =>
        {
            services.Remove(services.Single(s => s.ImplementationType == typeof(GallerelAuthorizationHandler)));
            services.AddScoped<IAuthorizationHandler, TestUserHandler>();
        });
    }

    public HttpClient Client(string? user = "tester")
    {
        var client = CreateClient();
        if (user is not null) client.DefaultRequestHeaders.Add("X-Test-User", user);
        return client;
    }
}
