/*
 * Builds a lookup from each source type to its single registered log processor once, at
 * construction, then returns the processor for a requested type or throws
 * InvalidOperationException when none is registered.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Core.Factory
{
    public class LogProcessorFactory
    {
        private readonly Dictionary<SourceType, ILogProcessor> _processors;

        public LogProcessorFactory(
            IEnumerable<ILogProcessor> processors)
        {
            // ToDictionary throws at construction if two processors report the same HandledType.
            _processors = processors
                .ToDictionary(p => p.HandledType, p => p);
        }

        public ILogProcessor GetProcessor(SourceType type)
        {
            if (_processors.TryGetValue(type, out var processor))
                return processor;

            throw new InvalidOperationException(
                $"No processor registered for source type {type}");
        }
    }
}
