using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;

namespace Gallerel.MonitoringAgent.AnypointMQ.Helpers
{
    /// <summary>
    /// Builds the two categories this agent reports under: one for the service as a whole and one
    /// for its individual queues.
    /// </summary>
    public static class AnypointMQCategoriesHelper
    {
        /// <summary>
        /// Creates the anypoint mq queue category.
        /// </summary>
        /// <returns>Category.</returns>
        public static Category CreateAnypointMQQueueCategory()
        {
            // The id comes from MessageQueueCategories.AnypointMQQueue and the display name is
            // fixed text. The description is set to an empty string rather than left null.
            return new Category { CategoryId = MessageQueueCategories.AnypointMQQueue, Name = "AnypointMQ Queue", Description = string.Empty };
        }

        /// <summary>
        /// Creates the anypoint MQ category.
        /// </summary>
        /// <returns>Category.</returns>
        public static Category CreateAnypointMQCategory()
        {
            // This is the service-level counterpart of the queue category, so its id must stay
            // distinct from AnypointMQQueue.
            return new Category { CategoryId = MessageQueueCategories.AnypointMQ, Name = "AnypointMQ", Description = string.Empty };
        }
    }
}
