/*
 * Indexes the batch processors injected under the "Logging" key by the source type each one
 * handles, so a caller gets one processor per enum value.
 */
namespace Gallerel.Libraries.Agent.Factories;

using Abstractions;

using Microsoft.Extensions.DependencyInjection;

public class BatchProcessorFactory<UNIONTYPE, SOURCETYPE>
    where SOURCETYPE : Enum
{
    private readonly Dictionary<SOURCETYPE, IBatchProcessor<UNIONTYPE, SOURCETYPE>> _processors = [];

    public BatchProcessorFactory(
        [FromKeyedServices("Logging")] IEnumerable<IBatchProcessor<UNIONTYPE, SOURCETYPE>> loggingProcessors)
    {
        foreach (var processor in loggingProcessors)
        {
            // TryAdd keeps the first processor seen for a HandledType, and later ones with the
            // same type are skipped without error.
            _processors.TryAdd(processor.HandledType, processor);
        }
    }

    /// <summary>
    /// Returns the processor registered for the supplied source type or throws
    /// <see cref="InvalidOperationException"/> when none was registered.
    /// </summary>
    public IBatchProcessor<UNIONTYPE, SOURCETYPE> GetProcessor(SOURCETYPE type)
    {
        // An enum value with no processor throws instead of returning null.
        return _processors.TryGetValue(type, out var processor)
            ? processor
            : throw new InvalidOperationException($"No batch processor registered for source type {type}");
    }
}
