/*
 * ActiveMQ connection settings; ActiveConsumers is the number of consumer threads, held between 1
 * and 10 at run time.
 */
namespace Gallerel.Service.CloudLoggerService.Models.Settings
{
    public class ActiveMQSettings
    {
        public string ConnectionString { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int ActiveConsumers { get; set; }
    }
}
