/*
 * Describes one queue source: how to reach a queue manager, which queue to read, where to post log
 * events and where to put rejected messages. Defaults come from initializers and the constructor.
 * The source is enabled, the polling interval is 60, the status code is -1 and the type name is
 * empty. BadMessages starts as an empty object, so its QueueName is null until configured.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.LogAgent.IBMIntegrationBus.Models.Settings
{
    public class WmqSource
    {
        public bool Enabled { get; set; } = true;

        public string Name { get; set; }

        public string Server { get; set; }

        public string Manager { get; set; }

        public string Username { get; set; }

        public ProtectedString Password { get; set; }

        public int Port { get; set; }

        public string Channel { get; set; }

        public bool UseSSL { get; set; }

        public string SSLCipherSpec { get; set; }

        public string SSLKeyRepository { get; set; }

        public string LogAPI { get; set; }

        public int LogAgentId { get; set; }

        public int PollingInterval { get; set; }

        public int DefaultLogStatusCode { get; set; } = -1;

        public string DefaultMessageTypeName { get; set; } = "";

        public string Queue { get; set; }

        public WmqSource()
        {
            BadMessages = new BadMessages();
            PollingInterval = 60;
        }

        public BadMessages BadMessages { get; set; }
    }

    public class BadMessages
    {
        /// <summary>
        /// When this name is null or blank, SendToBackoutQueue does not put the message anywhere.
        /// It only logs the payload as an error.
        /// </summary>
        public string QueueName { get; set; }
    }
}
