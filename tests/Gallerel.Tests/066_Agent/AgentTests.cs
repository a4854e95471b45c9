using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Diagnostics;
using Gallerel.Libraries.Agent.Dtos.Information;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Tests.AgentFramework;

public class AgentTests(AgentHost host) : IClassFixture<AgentHost>
{
    [Fact]
    public async Task Collected_items_pass_the_channels_to_the_processors_and_come_out_as_source()
    {
        // No monitoring item processed yet: the source is still pending.
        Assert.Equal(HttpStatusCode.NotModified, (await host.Client.GetAsync("source")).StatusCode);

        host.MonitorItems.Enqueue(new MonitorItem { Type = SourceType.Disk, Name = "C:", Status = ResourceStatusCodeDto.WARNING });
        host.LogItems.Enqueue(new LogItem { Type = SourceType.Disk, Text = "disk C: 91% full", Size = 16 });

        HttpResponseMessage response;
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while ((response = await host.Client.GetAsync("source")).StatusCode != HttpStatusCode.OK && DateTime.UtcNow < deadline)
            await Task.Delay(100);

        var source = await response.Content.ReadFromJsonAsync<SourceDto>();
        var resource = Assert.Single(source!.Resources);
        Assert.Equal(("C:", ResourceStatusCodeDto.WARNING, 1), (resource.Name, resource.StatusCode, resource.CategoryId));
        Assert.Equal("Disks", Assert.Single(source.Applications).Name);
        Assert.Equal("Disk", Assert.Single(source.Categories).Name);
        Assert.Equal("Test", source.Environment);

        var sink = (LogSink)host.App.Services.GetRequiredKeyedService<IBatchProcessor<LogItem, SourceType>>("Logging");
        while (sink.Received.IsEmpty && DateTime.UtcNow < deadline) await Task.Delay(100);
        Assert.Equal("disk C: 91% full", Assert.Single(sink.Received));
    }

    [Fact]
    public async Task Common_agent_endpoints_answer()
    {
        var information = (await host.Client.GetFromJsonAsync<ApiCollectionDto>("Information"))!.ToObject<InformationDto>();
        Assert.Equal(Environment.MachineName, information.Properties["Host"]);

        var actions = (await host.Client.GetFromJsonAsync<ApiCollectionDto>("actions?filter=Disk"))!.ToObject<List<ActionDto>>();
        Assert.Equal("Clean", Assert.Single(actions).Name);

        var logs = Directory.CreateDirectory(Path.Combine(host.ContentRoot, "DiagnosticsFiles")).FullName;
        await File.WriteAllTextAsync(Path.Combine(logs, "diagnostic.log.json"), "{\"Level\":\"Error\"}");
        var transfer = (await host.Client.GetFromJsonAsync<ApiCollectionDto>("diagnosticsdownload"))!.ToObject<Transfer>();
        using var zip = new ZipArchive(new GZipStream(new MemoryStream(transfer.Content), CompressionMode.Decompress));
        Assert.Equal(["diagnostic.log.json", "info.txt"], zip.Entries.Select(e => e.Name).Order());
        using var log = new StreamReader(zip.GetEntry("diagnostic.log.json")!.Open());
        Assert.Equal("{\"Level\":\"Error\"}", log.ReadToEnd());
    }

    [Fact]
    public async Task Collection_goes_on_after_a_failed_run()
    {
        var options = new ServiceCollection().AddOptions<CollectorSettings>().Services.BuildServiceProvider().GetRequiredService<IOptionsMonitor<CollectorSettings>>();
        var collector = new FailingOnceCollector(options);

        await collector.StartAsync(default);
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (Volatile.Read(ref collector.Runs) < 2 && DateTime.UtcNow < deadline)
            await Task.Delay(20);
        await collector.StopAsync(default);

        Assert.True(collector.Runs >= 2);
    }

    private sealed class FailingOnceCollector(IOptionsMonitor<CollectorSettings> options)
        : DataCollectorBackgroundServiceBase<CollectorSettings>(NullLogger.Instance, options)
    {
        public int Runs;

        protected override TimeSpan GetInterval(CollectorSettings settings) => TimeSpan.FromMilliseconds(20);

        protected override Task DoWorkAsync(CollectorSettings settings, CancellationToken stoppingToken)
            => Interlocked.Increment(ref Runs) == 1 ? throw new InvalidOperationException("collection failed once") : Task.CompletedTask;
    }
}
