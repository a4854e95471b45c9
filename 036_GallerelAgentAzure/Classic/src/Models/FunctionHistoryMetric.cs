/*
 * Run counts and the maximum duration for one function, located by subscription, resource group
 * and site name.
 */
namespace Gallerel.Agent.Azure.Models
{
    public class FunctionHistoryMetric
    {
        public string SubscriptionId { get; set; }
        public string ResourceGroupName { get; set; }
        public string WebSiteName { get; set; }
        public string FunctionName { get; set; }
        public int ExecutionCount { get; set; }
        public int FailedCount { get; set; }
        public double MaxDuration { get; set; }
    }
}
