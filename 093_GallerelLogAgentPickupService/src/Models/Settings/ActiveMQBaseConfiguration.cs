using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// A broker queue read through a connection string (ActiveMQ's tcp://host:61616, or amqp://host:5672 for AMQP 1.0);
    /// messages that are not logged go to DeadLetterQueue.
    /// </summary>
    public abstract class ActiveMQBaseConfiguration : BaseConfiguration
    {
        public string ConnectionString { get; set; }
        public string Username { get; set; }
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString Password { get; set; }
        public string Queue { get; set; }
        public string DeadLetterQueue { get; set; }
    }
}
