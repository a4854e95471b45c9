using System.Net;
using System.Net.Sockets;
using System.Text;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;
using Gallerel.Libraries.Plugins.Core.EmailPlugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Tests.PluginsCore;

// An alarm plugin built on 059 as 062 is: settings schema, stylesheet transform, SMTP send, history.
public class MailAlarm : AlarmPluginDistribution
{
    /// <summary>
    /// A fixed GUID, so the plugin has the same identity on every run.
    /// </summary>
    public override Guid PluginGUID => Guid.Parse("6A1C3A52-59C0-4E1B-9C1D-000000000059");
    public override string Name => "Test mail";
    public override string Description => "Mails the alarm";
    public override string Version => "1.0";
    public override string Settings => "{}";
    /// <summary>
    /// Builds the WebClientUrl field schema, which is shown only when $data.useLinks holds, as the
    /// schema test checks.
    /// </summary>
    public override string SettingsSchema => JsonConvert.SerializeObject(WebClientUrlSchema.Create("WebClientUrl", "Base address", "$data.useLinks"));
    public override bool UsingStylesheet => true;
    /// <summary>
    /// The fallback stylesheet, which the helper renders when the given stylesheet fails.
    /// </summary>
    public override LightStylesheet Stylesheet => new() { Liquid = "Default: {{ Customer }}" };
    public override string UpdateSettings(string settings) => settings;
    /// <summary>
    /// A test alarm takes exactly the same path as a real one.
    /// </summary>
    public override AlarmDistribution ExecuteTestAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken) => ExecuteAlarm(alarm, stylesheet, settings, cancellationToken);

    public override AlarmDistribution ExecuteAlarm(AlarmObject alarm, LightStylesheet stylesheet, string settings, CancellationToken cancellationToken)
    {
        // Expects the keys Port, To, User and Password. A missing Port makes the int cast throw,
        // while missing string keys become null.
        var s = JObject.Parse(settings);
        // A transform error comes back through the out parameter and is reported in the
        // distribution rather than thrown.
        var body = AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(alarm, stylesheet, Stylesheet, out var transformException);
        var auth = new BasicAuth { Enabled = true, Username = (string)s["User"], Password = (string)s["Password"] };
        // forceDisableSSL lets the client talk to the plain-text sink. GetAwaiter().GetResult()
        // blocks this synchronous method until the send ends and rethrows any exception unwrapped.
        EmailPlugin.SendEmail(false, (int)s["Port"], "127.0.0.1", auth, "gallerel@example.com", (string)s["To"], "Alarm " + alarm.Customer, body, true,
            forceDisableSSL: true, cancellationToken: cancellationToken).GetAwaiter().GetResult();
        // A single OK entry with the sent body as its log text and only the first monitor view's
        // id.
        return new AlarmDistribution { History = [AlarmHistory.OK(body, [alarm.MonitorViews[0].MonitorViewId])], Exception = transformException };
    }
}

// One SMTP session on 127.0.0.1 that accepts AUTH LOGIN and keeps what the client sent.
public sealed class SmtpSink
{
    /// <summary>
    /// Port 0 lets the system choose a free loopback port, which Port reads once the listener has
    /// started.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public List<string> Lines { get; } = [];
    public Task Session { get; }
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>
    /// Starting the listener before Serve makes Port valid and lets a client connect as soon as the
    /// constructor returns.
    /// </summary>
    public SmtpSink() { _listener.Start(); Session = Serve(); }

    private async Task Serve()
    {
        using var client = await _listener.AcceptTcpClientAsync();
        // Stopping the listener after the first accept means no second connection is taken, so the
        // sink serves one session only.
        _listener.Stop();
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        // AutoFlush sends each reply at once, and NewLine adds the CRLF that ends every SMTP line.
        var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
        await writer.WriteLineAsync("220 sink");
        // data is true between DATA and the lone '.', and auth counts the steps of an AUTH LOGIN
        // exchange, staying 0 when none is running.
        var (data, auth) = (false, 0);
        while (await reader.ReadLineAsync() is { } line)
        {
            Lines.Add(line);
            // Message lines are recorded until the lone '.', which ends the message with a 250
            // reply.
            if (data) { if (line == ".") { data = false; await writer.WriteLineAsync("250 queued"); } continue; }
            // Trace: after AUTH, auth is 1, so the next line gets the second 334 and auth becomes
            // 2. The line after that gets 235, auth becomes 3 and % 3 turns it back to 0. The two
            // lines recorded in between are the base64 user and password.
            if (auth > 0) { await writer.WriteLineAsync(auth++ == 1 ? "334 UGFzc3dvcmQ6" : "235 ok"); auth %= 3; continue; }
            var verb = line.Split(' ')[0].ToUpperInvariant();
            (data, auth) = (verb == "DATA", verb == "AUTH" ? 1 : 0);
            await writer.WriteLineAsync(verb switch
            {
                "EHLO" => "250-sink\r\n250 AUTH LOGIN",
                "AUTH" => "334 VXNlcm5hbWU6",
                "DATA" => "354 go on",
                "QUIT" => "221 bye",
                _ => "250 ok"
            });
            // QUIT ends the loop, which completes Session.
            if (verb == "QUIT") break;
        }
    }

    /// <summary>
    /// Base64-decodes a recorded line, such as the user or password sent after AUTH LOGIN.
    /// </summary>
    public string Decoded(int index) => Encoding.UTF8.GetString(Convert.FromBase64String(Lines[index]));
}

public class PluginsCoreTests
{
    /// <summary>
    /// Builds a new alarm on each call, with one monitor view of id 7 and a ProductStatus that the
    /// XSLT must not see but Liquid can.
    /// </summary>
    private static AlarmObject Alarm() => new()
    {
        Customer = "Acme",
        ProductStatus = new ProductStatus { IsTrial = true, ExpirationDate = new DateTime(2030, 1, 1) },
        MonitorViews = [new LightMonitorView { MonitorViewId = 7, Name = "Orders", StatusCode = new LightMonitorStatusCode { StatusCode = 2, Name = "ERROR" } }]
    };

    /// <summary>
    /// The bracketed count of ProductStatus elements shows whether ProductStatus was in the XML,
    /// and the test expects 0.
    /// </summary>
    private const string Xslt = """
        <xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"><xsl:output method="html"/>
        <xsl:template match="/"><p>View <xsl:value-of select="AlarmObject/MonitorViews/MonitorView/Name"/> is <xsl:value-of select="AlarmObject/MonitorViews/MonitorView/StatusCode/Name"/>[<xsl:value-of select="count(//ProductStatus)"/>]</p></xsl:template></xsl:stylesheet>
        """;

    [Fact]
    public async Task Alarm_plugin_mails_the_transformed_alarm_over_smtp()
    {
        var sink = new SmtpSink();
        var settings = $$"""{"Port":{{sink.Port}},"To":"ops@example.com","User":"mailer","Password":"s3cret"}""";

        var result = new MailAlarm().ExecuteAlarm(Alarm(), new LightStylesheet { XSLT = Xslt }, settings, CancellationToken.None);
        // WaitAsync throws TimeoutException if the client has not sent QUIT within 10 seconds.
        await sink.Session.WaitAsync(TimeSpan.FromSeconds(10));

        // The XSLT sees the alarm as XML; ProductStatus is kept out of it.
        Assert.Null(result.Exception);
        Assert.Equal("<p>View Orders is ERROR[0]</p>", result.History.Single().LogText);
        Assert.Equal(AlarmHistoryStatusCode.OK, result.History[0].StatusCode);
        Assert.Equal([7], result.History[0].MonitorViewIds);
        // The two lines after AUTH LOGIN are the user and the password, in that order.
        var auth = sink.Lines.FindIndex(l => l.StartsWith("AUTH LOGIN"));
        Assert.Equal(("mailer", "s3cret"), (sink.Decoded(auth + 1), sink.Decoded(auth + 2)));
        Assert.Contains("RCPT TO:<ops@example.com>", sink.Lines);
        Assert.Contains("Subject: Alarm Acme", sink.Lines);
        Assert.Contains("Content-Type: text/html; charset=utf-8", sink.Lines);
        Assert.Contains("<p>View Orders is ERROR[0]</p>", sink.Lines);
    }

    [Fact]
    public void Liquid_sees_the_product_status_and_a_broken_stylesheet_falls_back_to_the_default()
    {
        var liquid = new LightStylesheet { Liquid = "{{ Customer }} trial={{ ProductStatus.IsTrial }}" };
        // Liquid renders the boolean as lowercase true.
        Assert.Equal("Acme trial=true", AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(Alarm(), liquid, new MailAlarm().Stylesheet, out var none));
        Assert.Null(none);

        // An unclosed XSLT fails to load, so the helper falls back to the plugin's default Liquid
        // and reports the error through the out parameter.
        var broken = new LightStylesheet { XSLT = "<xsl:stylesheet" };
        Assert.Equal("Default: Acme", AlarmStylesheetMessageTransformationHelper.ApplyStylesheet(Alarm(), broken, new MailAlarm().Stylesheet, out var error));
        Assert.NotNull(error);
    }

    [Fact]
    public async Task Settings_schema_and_address_validation()
    {
        var field = JObject.Parse(new MailAlarm().SettingsSchema);
        // The serialized schema holds the property name, the ngRequired and ngShow attributes and
        // the Required message.
        Assert.Equal("WebClientUrl", (string)field["property"]);
        Assert.Equal(("true", "$data.useLinks"), ((string)field["attr"]["ngRequired"], (string)field["attr"]["ngShow"]));
        Assert.Equal(WebClientUrlSchema.RequiredMessage, (string)field["msgs"]["Required"]);

        Assert.True(EmailPlugin.IsValidAddress("ops@example.com"));
        Assert.False(EmailPlugin.IsValidAddress(" "));
        // An invalid recipient ends the send with an InvalidOperationException whose message
        // carries the address.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            EmailPlugin.SendEmail(false, 25, "127.0.0.1", null, "gallerel@example.com", "not an address", "s", "m", false));
        Assert.Equal("Invalid recipient address: not an address", ex.Message);
    }
}
