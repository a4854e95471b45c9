using System;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    /// <summary>
    /// Type of Anypoint MQ API.
    /// </summary>
    public enum AnypointMqAPIType
    {
        /// <summary>
        /// Selects which Anypoint MQ API family a request targets.
        /// </summary>
        Admin,
        Stats,
        Api
    }
}
