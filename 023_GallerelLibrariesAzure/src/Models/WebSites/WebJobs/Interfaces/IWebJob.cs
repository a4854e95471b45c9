/*
 * Describes a web job as plain read-write strings: its id, name, type, location and run command,
 * plus the subscription, tenant, resource group and site it belongs to.
 */
namespace Gallerel.Libraries.Azure.Models.WebSites.WebJobs.Interfaces
{
    public interface IWebJob
    {
        string id { get; set; }
        string location { get; set; }
        string name { get; set; }
        string resourceGroup { get; set; }
        string run_command { get; set; }
        string subscriptionId { get; set; }
        string subscriptionName { get; set; }
        string tenantId { get; set; }
        string type { get; set; }
        string webSiteName { get; set; }
    }
}
