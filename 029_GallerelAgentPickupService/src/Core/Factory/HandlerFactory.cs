using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Core.Factory
{
    /// <summary>
    /// Creates handler instances based on source type.
    /// </summary>
    public class HandlerFactory
    {
        private readonly Dictionary<SourceType, IErrorHandler> _errorHandlers;
        private readonly Dictionary<SourceType, ILogAcknowledgementHandler> _ackHandlers;


        /// <summary>
        /// Initializes a new instance of the <see cref="HandlerFactory"/> class.
        /// </summary>
        /// <param name="errorHandlers">The error handlers.</param>
        /// <param name="ackHandlers">The ack handlers.</param>
        public HandlerFactory(
            IEnumerable<IErrorHandler> errorHandlers,
            IEnumerable<ILogAcknowledgementHandler> ackHandlers)
        {
            // ToDictionary throws ArgumentException if two handlers report the same HandledType,
            // so duplicates fail when the factory is built.
            _errorHandlers = errorHandlers.ToDictionary(h => h.HandledType);
            _ackHandlers = ackHandlers.ToDictionary(h => h.HandledType);
        }


        /// <summary>
        /// Gets the error handler.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public IErrorHandler GetErrorHandler(SourceType type)
        {
            // An unregistered source type fails at lookup with NotSupportedException.
            return _errorHandlers.TryGetValue(type, out var h)
                ? h
                : throw new NotSupportedException($"No error handler for {type}");
        }

        /// <summary>
        /// Gets the ack handler.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public ILogAcknowledgementHandler GetAckHandler(SourceType type)
        {
            return _ackHandlers.TryGetValue(type, out var h)
                ? h
                : throw new NotSupportedException($"No ack handler for {type}");
        }
    }
}
