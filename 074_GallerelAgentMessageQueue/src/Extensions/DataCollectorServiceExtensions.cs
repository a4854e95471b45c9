/*
 * Registers a data pipeline in the dependency injection container. It adds a collector as a
 * singleton, a hosted background service, and processors as keyed singletons under a pipeline-type
 * string. AddDataCollectorService2 registers exactly one processor in the same call.
 * AddDataCollectorService3 returns a builder that holds the collection and key, so chained
 * AddProcessor calls can add any number of processors under that key.
 */
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.Agent.Abstractions;

using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.MessageQueue.Extensions;

public static class DataCollectorServiceExtensions
{
    public static IServiceCollection AddDataCollectorService2<COLLECTOR, COLLECTORBACKGROUNDSERVICE, PROCESSOR, UNIONTYPE, SOURCETYPE, SETTINGS>(this IServiceCollection services, string pipelineType)
        where SOURCETYPE : System.Enum
        where UNIONTYPE : UnionTypeBase<SOURCETYPE>
        where COLLECTOR : class, IDataCollector<UNIONTYPE, SETTINGS>
        where COLLECTORBACKGROUNDSERVICE : class, Microsoft.Extensions.Hosting.IHostedService
        where PROCESSOR : class, IDataProcessor<UNIONTYPE, SOURCETYPE>
    {
        services.AddSingleton<COLLECTOR>();
        // AddHostedService registers through TryAddEnumerable, so adding the same background
        // service type again for another pipeline is ignored.
        services.AddHostedService<COLLECTORBACKGROUNDSERVICE>();
        // Keyed registrations are appended, not replaced, so calling this twice with the same
        // pipelineType leaves two processors under that key.
        services.AddKeyedSingleton<IDataProcessor<UNIONTYPE, SOURCETYPE>, PROCESSOR>(pipelineType);

        return services;
    }

    /// <summary>
    /// Configure a Data Collector Background Service and it's Message Processors in the Dependency Injection container.
    /// </summary>
    public static DataPipelineBuilder<COLLECTOR, COLLECTORBACKGROUNDSERVICE, UNIONTYPE, SOURCETYPE, SETTINGS>
     AddDataCollectorService3<COLLECTOR, COLLECTORBACKGROUNDSERVICE, UNIONTYPE, SOURCETYPE, SETTINGS>(this IServiceCollection services, string pipelineType)
                    where SOURCETYPE : System.Enum
                    where UNIONTYPE : UnionTypeBase<SOURCETYPE>
                    where COLLECTOR : class, IDataCollector<UNIONTYPE, SETTINGS>
                    where COLLECTORBACKGROUNDSERVICE : class, Microsoft.Extensions.Hosting.IHostedService
    {
        services.AddSingleton<COLLECTOR>();
        services.AddHostedService<COLLECTORBACKGROUNDSERVICE>();

        // Return a builder for adding multiple processors
        return new DataPipelineBuilder<COLLECTOR, COLLECTORBACKGROUNDSERVICE, UNIONTYPE, SOURCETYPE, SETTINGS>(services, pipelineType);
    }
}

/// <summary>
/// Carries the service collection and pipeline key out of AddDataCollectorService3; it registers
/// nothing until AddProcessor is called.
/// </summary>
public class DataPipelineBuilder<COLLECTOR, COLLECTORBACKGROUNDSERVICE, UNIONTYPE, SOURCETYPE, SETTINGS>
        where SOURCETYPE : System.Enum
        where UNIONTYPE : UnionTypeBase<SOURCETYPE>
        where COLLECTOR : class, IDataCollector<UNIONTYPE, SETTINGS>
        where COLLECTORBACKGROUNDSERVICE : class, Microsoft.Extensions.Hosting.IHostedService
{
    private IServiceCollection services;
    private string _pipelineType;

    public DataPipelineBuilder(IServiceCollection services, string pipelineType)
    {
        this.services = services;
        _pipelineType = pipelineType;
    }

    public DataPipelineBuilder<COLLECTOR, COLLECTORBACKGROUNDSERVICE, UNIONTYPE, SOURCETYPE, SETTINGS> AddProcessor<PROCESSOR>() where PROCESSOR : class, IDataProcessor<UNIONTYPE, SOURCETYPE>
    {
        // For example, AddProcessor<A>().AddProcessor<B>() leaves both under the key, resolvable
        // together as an enumerable, while a single keyed resolve yields B, the last added.
        services.AddKeyedSingleton<IDataProcessor<UNIONTYPE, SOURCETYPE>, PROCESSOR>(_pipelineType);
        return this;
    }
}
