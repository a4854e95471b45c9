/*
 * Maps the data processors injected under the "Monitoring" key by their HandledType, and
 * GetProcessor returns the match or throws InvalidOperationException.
 */
namespace Gallerel.Libraries.Agent.Factories;

using Abstractions;

using Microsoft.Extensions.DependencyInjection;

public class DataProcessorFactory<UNIONTYPE, SOURCETYPE>
    where SOURCETYPE : Enum
{
    private readonly Dictionary<SOURCETYPE, IDataProcessor<UNIONTYPE, SOURCETYPE>> _processors = [];

    /// <summary>
    /// Only services registered under the "Monitoring" key are injected, so an empty set makes
    /// every lookup throw.
    /// </summary>
    public DataProcessorFactory(
        [FromKeyedServices("Monitoring")] IEnumerable<IDataProcessor<UNIONTYPE, SOURCETYPE>> monitoringProcessors)
    {
        foreach (var processor in monitoringProcessors)
        {
            // When HandledType values repeat, the first processor enumerated is kept.
            _processors.TryAdd(processor.HandledType, processor);
        }
    }

    public IDataProcessor<UNIONTYPE, SOURCETYPE> GetProcessor(SOURCETYPE type)
    {
        return _processors.TryGetValue(type, out var processor)
            ? processor
            : throw new InvalidOperationException($"No processor registered for source type {type}");
    }
}
