/*
 * Names one child folder to leave out of recursive folder scans.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    public class ExcludeChildFolder
    {

        public string Name { get; set; }



    }
}
