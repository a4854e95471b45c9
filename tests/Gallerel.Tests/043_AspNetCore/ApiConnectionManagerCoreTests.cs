/*
 * Checks ApiConnectionManagerCore.IsAlive against an HttpListener that answers exactly one
 * request. CallIsAlive serves the reply, captures the path and X-ApiKey header it received, and
 * returns them with IsAlive's result or its exception. Awaiting the served task makes sure the
 * request was actually made before anything is asserted.
 */
using System.Net;
using System.Net.Sockets;
using Gallerel.Libraries.AspNetCore.Api;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Tests.AspNetCore;

public class ApiConnectionManagerCoreTests
{
    // Answers one request with the given status and body and hands back what it received.
    private static async Task<(bool? alive, Exception? error, string? path, string? apiKey)> CallIsAlive(HttpStatusCode status, string body)
    {
        var port = TestPorts.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serves only the first request; a second call would find nobody answering.
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.Url!.AbsolutePath, context.Request.Headers["X-ApiKey"]);
            context.Response.StatusCode = (int)status;
            await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(body));
            context.Response.Close();
            return seen;
        });

        var factory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        var manager = new ApiConnectionManagerCore(factory, $"http://127.0.0.1:{port}/", "agent-key");
        bool? alive = null;
        Exception? error = null;
        // The exception is caught so that a failure test can look at it after the request has been
        // served.
        try { alive = await manager.IsAlive(); } catch (Exception e) { error = e; }
        var (path, apiKey) = await served;
        return (alive, error, path, apiKey);
    }

    [Fact]
    public async Task AgentIsAskedOnItsRouteWithTheApiKey()
    {
        // The body has spaces around true, so surrounding whitespace must not stop it being read
        // as true.
        var (alive, error, path, apiKey) = await CallIsAlive(HttpStatusCode.OK, " true ");

        Assert.Null(error);
        Assert.True(alive);
        Assert.Equal("/IsAlive", path);
        Assert.Equal("agent-key", apiKey);
    }

    [Fact]
    public async Task FailedReplyThrowsWithItsBody()
    {
        var (_, error, _, _) = await CallIsAlive(HttpStatusCode.InternalServerError, "agent down");

        // A non-success reply makes IsAlive throw, with the reply body in its message.
        Assert.Contains("agent down", error!.Message);
    }
}
