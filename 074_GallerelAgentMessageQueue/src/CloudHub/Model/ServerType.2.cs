using System;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    /// <summary>
    /// Type of Anypoint MQ server.
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Distinguishes a self-hosted Anypoint server from the CloudHub-managed one.
        /// </summary>
        Hybrid,
        CloudHub
    }
}
