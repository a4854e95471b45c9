using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services
{
    /// <summary>
    /// Factory for <see cref="IMsmqConnectionService"/> instances.
    /// </summary>
    public interface IMsmqConnectionFactory
    {
        /// <summary>
        /// Creates an <see cref="IMsmqConnectionService"/> instance for the specified hostname.
        /// </summary>
        /// <param name="hostname">The hostname of the MSMQ server.</param>
        /// <returns>An instance of <see cref="IMsmqConnectionService"/> for the specified hostname.</returns>
        IMsmqConnectionService Create(string hostname);
    }
}
