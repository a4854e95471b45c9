/*
 * Builds Category records that describe MSMQ queue kinds, each pairing an identifier from
 * MessageQueueCategories with a display name and a description. Every method returns a new
 * instance on each call, so a caller can change or store the result without affecting other
 * callers. Unlike the Service Bus helper, this class has no method that adds its categories to a
 * Source.
 */
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers
{
    /// <summary>
    /// The class is public but all of its members are internal, so code outside this assembly can
    /// see the type yet cannot call any of its factories.
    /// </summary>
    public static class CategoriesMSMQHelper
    {
        /// <summary>
        /// Creates the MSMQ category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateMSMQCategory()
        {
            // CategoryId is read from the shared MessageQueueCategories model, so changing an
            // identifier there changes the matching category built here without any edit to this
            // file.
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.MSMQ,
                Name = "MSMQ",
                Description = "MSMQ related information"
            };
        }

        /// <summary>
        /// Creates the MSMQ private queues category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateMSMQPrivateQueuesCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.MSMQPrivateQueue,
                Name = "MSMQ Private Queue",
                Description = "MSMQ Private queues are queues that are not published in Active Directory Domain Services and are displayed only on the local computer that contains them"
            };
        }

        /// <summary>
        /// Creates the MSMQ journal queues category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateMSMQJournalQueuesCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.MSMQJournalQueue,
                Name = "MSMQ Journal Queue",
                Description = "MSMQ Journal queues are queues, when enabled, retain copies of all deleted messages from other queues."
            };
        }

        /// <summary>
        /// Creates the MSMQ public queues category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateMSMQPublicQueuesCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.MSMQPublicQueue,
                Name = "MSMQ Public Queue",
                Description = "MSMQ In a domain environment, public queues are queues that are published in Active Directory Domain Services and hence are replicated throughout your Server family forest"
            };
        }

        /// <summary>
        /// Creates the MSMQ system queues category.
        /// </summary>
        /// <returns></returns>
        internal static Category CreateMSMQSystemQueuesCategory()
        {
            return new Category
            {
                CategoryId = Base.Models.MessageQueueCategories.MSMQSystemQueue,
                Name = "MSMQ System Queue",
                Description = "MSMQ Private queues are queues that are not published in Active Directory Domain Services and are displayed only on the local computer that contains them"
            };
        }
    }
}
