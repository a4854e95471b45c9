namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// ResourceGroup property bag
    /// </summary>
    public class ResourceGroupData
    {
        /// <summary>
        /// Gets or sets the Description.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }
    }
}
