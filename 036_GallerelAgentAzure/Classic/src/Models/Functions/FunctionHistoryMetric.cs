namespace Gallerel.Agent.Azure.Models.Functions
{
    /// <summary>
    /// FunctionHistoryMetric.
    /// </summary>
    public class FunctionHistoryMetric
	{
		/// <summary>
		/// Gets or sets the execution count.
		/// </summary>
		/// <value>The execution count.</value>
		public int ExecutionCount { get; set; }

		/// <summary>
		/// Gets or sets the failed count.
		/// </summary>
		/// <value>The failed count.</value>
		public int FailedCount { get; set; }

		/// <summary>
		/// Gets or sets the name of the Function.
		/// </summary>
		/// <value>The name of the Function.</value>
		public string FunctionName { get; set; }

		/// <summary>
		/// Gets or sets the maximum duration.
		/// </summary>
		/// <value>The maximum duration.</value>
		public double MaxDuration { get; set; }

        /// <summary>
        /// Gets or sets the name of the resource group.
        /// </summary>
        /// <value>The name of the resource group.</value>
        public string ResourceGroupName { get; set; }

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        /// <value>The subscription identifier.</value>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the web site.
        /// </summary>
        /// <value>The name of the web site.</value>
        public string WebSiteName { get; set; }
    }
}
