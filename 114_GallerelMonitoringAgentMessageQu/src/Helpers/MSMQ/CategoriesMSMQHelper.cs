/*
 * Builds the Category records for MSMQ and for its private, journal, public and system queue
 * kinds, each tagged with its MessageQueueCategories id, a display name and a description. Each
 * method returns a new instance on every call, and the methods are internal, so they can be called
 * only from within this assembly.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers.MSMQ
{
    public static class CategoriesMSMQHelper
    {
        /// <summary>
        /// Top-level MSMQ category, the parent grouping for the queue-kind categories below.
        /// </summary>
        internal static Category CreateMSMQCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.MSMQ,
                Name = "MSMQ",
                Description = "MSMQ related information"
            };
        }

        /// <summary>
        /// Category for queues that exist only on the local machine.
        /// </summary>
        internal static Category CreateMSMQPrivateQueuesCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.MSMQPrivateQueue,
                Name = "MSMQ Private Queue",
                Description =
                    "MSMQ Private queues are queues that are not published in Active Directory Domain Services and are displayed only on the local computer that contains them"
            };
        }

        /// <summary>
        /// Category for journal queues, which keep copies of deleted messages when enabled.
        /// </summary>
        internal static Category CreateMSMQJournalQueuesCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.MSMQJournalQueue,
                Name = "MSMQ Journal Queue",
                Description =
                    "MSMQ Journal queues are queues, when enabled, retain copies of all deleted messages from other queues."
            };
        }

        /// <summary>
        /// Category for queues published in the directory service.
        /// </summary>
        internal static Category CreateMSMQPublicQueuesCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.MSMQPublicQueue,
                Name = "MSMQ Public Queue",
                Description =
                    "MSMQ In a domain environment, public queues are queues that are published in Active Directory Domain Services and hence are replicated throughout your NamespaceName family forest"
            };
        }

        /// <summary>
        /// Category tagged with the MSMQSystemQueue id.
        /// </summary>
        internal static Category CreateMSMQSystemQueuesCategory()
        {
            return new Category
            {
                CategoryId = MessageQueueCategories.MSMQSystemQueue,
                Name = "MSMQ System Queue",
                Description =
                    "MSMQ Private queues are queues that are not published in Active Directory Domain Services and are displayed only on the local computer that contains them"
            };
        }
    }
}
