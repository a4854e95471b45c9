/*
 * Plain data holder with four string settings: identifier, encoding, formatter name and tab.
 */
namespace Gallerel.MonitoringAgent.MessageQueue
{
    public class DownloadProperties
    {
        public string identifier { get; set; }
        public string encoding { get; set; }
        public string formatterName { get; set; }
        public string tab { get; set; }
    }
}
