using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Channels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Controllers;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Tests.AgentFramework;

// A minimal agent on 066: one source type, a monitoring and a logging collector, their processors.
public enum SourceType { Disk }
public class MonitorItem : UnionTypeBase<SourceType> { public string Name { get; set; } = ""; public ResourceStatusCodeDto Status { get; set; } }
public class LogItem : UnionTypeBase<SourceType> { public string Text { get; set; } = ""; }
public class CollectorSettings { }

public class Collector<T>(ConcurrentQueue<T> queue) : IDataCollector<T, CollectorSettings>
{
    public async Task<bool> GetDataAsync(ChannelWriter<T> writer, CancellationToken stoppingToken)
    {
        var any = false;
        while (queue.TryDequeue(out var item)) { await writer.WriteAsync(item, stoppingToken); any = true; }
        return any;
    }
    public void Reload(CollectorSettings settings, CancellationToken stoppingToken) { }
    public void ResetLastProcessedTimeForConfiguration(Guid Id) { }
}

public class CollectorService<T>(ILogger<DataCollectorBackgroundService<Collector<T>, T, CollectorSettings>> logger, IOptionsMonitor<CollectorSettings> options, Collector<T> collector, ChannelWriter<T> writer)
    : DataCollectorBackgroundService<Collector<T>, T, CollectorSettings>(logger, options, collector, writer)
{
    protected override TimeSpan GetInterval(CollectorSettings settings) => TimeSpan.FromMilliseconds(200);
}

public class DiskProcessor : IMonitorProcessor<MonitorItem, SourceType>
{
    public SourceType HandledType => SourceType.Disk;
    public ResourceCollection Resources { get; } = new();
    public bool InitialProsessingComplete { get; private set; }
    public Task ProcessAsync(MonitorItem message, CancellationToken token)
    {
        Resources.AddOrReplace(new Resource { Name = message.Name, StatusCode = message.Status, CategoryId = 1, Application = "Disks" }, r => r.Name == message.Name);
        InitialProsessingComplete = true;
        return Task.CompletedTask;
    }
}

public class LogSink : IBatchProcessor<LogItem, SourceType>
{
    public ConcurrentQueue<string> Received { get; } = new();
    public SourceType HandledType => SourceType.Disk;
    public Task ProcessBatchAsync(IList<LogItem> batch, CancellationToken cancellationToken)
    {
        foreach (var item in batch) Received.Enqueue(item.Text);
        return Task.CompletedTask;
    }
}

public class Categories : ICategoryTypeService
{
    public IEnumerable<CategoryDto> GetCategories() => [new() { CategoryId = 1, Name = "Disk" }, new() { CategoryId = 2, Name = "Unused" }];
}

public class SourceInformation : ISourceInformation
{
    public string Environment => "Test";
    public string AgentType => "Disk";
    public SourceDtoExtensions Extensions => SourceDtoExtensions.None;
}

public class RemoteConfig : IRemoteConfigJsonService { public string GetSchema() => "{}"; }

public class AgentActionsController(ILogger<AgentActionsController> logger) : ActionsControllerBase(logger)
{
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        => categoryName == "Disk" ? [new ActionDto { Name = "Clean", Method = "GET", Fields = [] }] : [];
}

public sealed class AgentHost : IAsyncLifetime
{
    private class ActionsControllerFeature : IApplicationFeatureProvider<ControllerFeature>
    {
        public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature) => feature.Controllers.Add(typeof(AgentActionsController).GetTypeInfo());
    }

    public string ContentRoot { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t066-" + Guid.NewGuid().ToString("N"))).FullName;
    public ConcurrentQueue<MonitorItem> MonitorItems { get; } = new();
    public ConcurrentQueue<LogItem> LogItems { get; } = new();
    public HttpClient Client { get; private set; } = null!;
    public WebApplication App { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = ContentRoot });
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.AddCommonAgentServices<RemoteConfig>();
        builder.AddDataProcessingChannel<MonitorItem, MonitorPipelinesConfiguration, SourceType>("Settings:Monitoring:MonitorPipelinesConfiguration");
        builder.AddDataProcessingChannel<LogItem, LogPipelinesConfiguration, SourceType>("Settings:Logging:LogPipelinesConfiguration");
        builder.Services.AddSingleton(MonitorItems).AddSingleton(LogItems)
            .AddCategoryTypes<Categories>()
            .AddSingleton<ISourceInformation, SourceInformation>()
            .AddCollector<Collector<MonitorItem>, CollectorService<MonitorItem>, MonitorItem, SourceType, CollectorSettings>()
            .AddCollector<Collector<LogItem>, CollectorService<LogItem>, LogItem, SourceType, CollectorSettings>()
            .AddProcessor<DiskProcessor, MonitorItem, SourceType>("Monitoring")
            .AddBatchProcessor<LogSink, LogItem, SourceType>("Logging")
            .AddProcessingServices<MonitorItem, LogItem, SourceType, CollectorSettings>()
            .AddControllers().AddJsonOptions(o => o.JsonSerializerOptions.PropertyNamingPolicy = null)
            .AddApplicationPart(typeof(SourceController).Assembly)
            .ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new ActionsControllerFeature()));
        App = builder.Build();
        App.MapControllers();
        await App.StartAsync();
        Client = new HttpClient { BaseAddress = new Uri(App.Urls.First()) };
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        Directory.Delete(ContentRoot, true);
    }
}
