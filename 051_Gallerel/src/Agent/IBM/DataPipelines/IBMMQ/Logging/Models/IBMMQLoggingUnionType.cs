/*
 * Immutable record that carries one IBM MQ message with its id, raw text, put time, source
 * settings and queue manager, each set once through init-only properties.
 */
using System;
using System.Linq;
using Gallerel.Agent.IBM.Models.Settings;
using IBM.WMQ;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models
{
    public record IBMMQLoggingUnionType
    {
        /// <summary>
        /// Defaults to an empty string, while MessageId and RawMessage stay null unless they are
        /// set.
        /// </summary>
        public String LogSourceName { get; init; } = string.Empty;
        public String MessageId { get; init; }

        public String RawMessage { get; init; }

        public DateTimeOffset? PutDateTime { get; init; }
        public MQMessage MQMessage { get; init; } // mq message object
        public LogSource LogSourceConfig { get; init; } // source settings from configuration
        public MQQueueManager QueueManager { get; init; }

        public long EventNumber { get; init; } = 0;
    }
}
