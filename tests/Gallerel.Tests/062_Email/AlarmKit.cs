using System.Net;
using System.Net.Sockets;
using System.Text;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.SecretManagement.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.Tests.Email;

/// <summary>
/// What the alarm plugins need around them: the services 039 gives them (SecretManager) and an alarm
/// with one Monitor View in Error.
/// </summary>
public static class AlarmKit
{
    /// <summary>
    /// The keys sit under "SecretManagement", and only that section is passed in. The certificate
    /// folder is a fixed temp path, so it is shared across runs.
    /// </summary>
    public static IServiceScopeFactory Services() => new ServiceCollection().AddLogging()
        .AddSecretManagement(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SecretManagement:AutoGenerateCertificate"] = "true",
            ["SecretManagement:DefaultCertificateStoreId"] = "FileCertificateStore",
            ["SecretManagement:CertificateProvider:FileCertificateStore:DirectoryPath"] = Path.Combine(Path.GetTempPath(), "t022-certs"),
        }).Build().GetSection("SecretManagement"))
        .BuildServiceProvider().GetRequiredService<IServiceScopeFactory>();

    /// <summary>
    /// A null mailAddress leaves the view's user without an address, which is how the test-alarm
    /// test calls it.
    /// </summary>
    public static AlarmObject Alarm(string? mailAddress = null) => new()
    {
        Customer = "Acme",
        Environment = "Test",
        Version = "7.5",
        Created = DateTime.UtcNow,
        ProductStatus = new ProductStatus { IsTrial = true, ExpirationDate = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
        MonitorViews =
        [
            new LightMonitorView
            {
                // StatusCode 2 named "Error" on both the view and its changed resource. The
                // resource's LogText is the text the mail is expected to contain.
                MonitorViewId = 7,
                Name = "Orders",
                StatusCode = new LightMonitorStatusCode { StatusCode = 2, Name = "Error" },
                ChangedResources = [new LightResource { ResourceId = 1, Name = "Order queue", StatusCode = new LightMonitorStatusCode { StatusCode = 2, Name = "Error" }, LogText = "Queue depth 512" }],
                Users = [new LightUser { UserId = 1, Name = "Ops", MailAddress = mailAddress }],
            },
        ],
    };
}

/// <summary>
/// The smallest SMTP server on 127.0.0.1 that MailKit talks to: every command is accepted and each
/// message (headers and body, as sent) is kept.
/// </summary>
public sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port. Port reads it back after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);

    public SmtpListener()
    {
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                // Clients are served one after another. The using disposes each client after QUIT
                // or when its stream ends.
                using var client = await _listener.AcceptTcpClientAsync();
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                // The greeting is sent first, before any client command.
                await writer.WriteLineAsync("220 localhost");
                string? line;
                while ((line = await reader.ReadLineAsync()) != null && !line.StartsWith("QUIT"))
                {
                    // EHLO, MAIL FROM, RCPT TO and the rest all get a bare 250, so no extensions
                    // are advertised.
                    if (!line.StartsWith("DATA"))
                    {
                        await writer.WriteLineAsync("250 localhost");
                        continue;
                    }

                    await writer.WriteLineAsync("354 go on");
                    var message = new StringBuilder();
                    // A line holding only "." ends the message, as does a closed stream. Every
                    // line before it is kept as sent.
                    while ((line = await reader.ReadLineAsync()) is not null and not ".")
                        message.AppendLine(line);
                    // Locked because the accept loop adds messages while the test thread reads the
                    // list.
                    lock (Messages)
                        Messages.Add(message.ToString());
                    await writer.WriteLineAsync("250 queued");
                }

                await writer.WriteLineAsync("221 bye");
            }
        });
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public List<string> Messages { get; } = [];

    public void Dispose() => _listener.Stop();
}
