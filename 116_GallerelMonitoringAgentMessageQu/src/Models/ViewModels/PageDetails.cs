namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

    /// <summary>
    /// Class PageDetails.
    /// </summary>
    public class PageDetails
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageDetails"/> class.
        /// </summary>
        public PageDetails()
        {
            // All three tabs start non-null so views can index them without a check.
            this.Active = new PageSpecific();
            this.DeadLetter = new PageSpecific();
            this.Schedule = new PageSpecific();
        }

        /// <summary>
        /// Gets or sets the active.
        /// </summary>
        /// <value>The active.</value>
        public PageSpecific Active { get; set; }

        /// <summary>
        /// Gets or sets the dead letter.
        /// </summary>
        /// <value>The dead letter.</value>
        public PageSpecific DeadLetter { get; set; }

        /// <summary>
        /// Gets or sets the type of the queue.
        /// </summary>
        /// <value>The type of the queue.</value>
        public string QueueType { get; set; }

        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        /// <value>The schedule.</value>
        public PageSpecific Schedule { get; set; }
    }
}
