/*
 * Connection details for one IBM MQ queue. Core creates one work item per entry, and Name appears
 * in that work item's name, as in "CheckIBMMQueueWorkItem (Name)".
 */
namespace Gallerel.Service.CloudLoggerService.Models.Settings
{
    public class IBMMQ
    {
        public string Name { get; set; }

        public string Server { get; set; }

        public string Manager { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Channel { get; set; }

        public string Queue { get; set; }

        public bool IsPayloadLogger { get; set; }
    }
}
