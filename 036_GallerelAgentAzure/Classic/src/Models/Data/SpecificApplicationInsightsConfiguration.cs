using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Data
{
	/// <summary>
	/// Class SpecificApplicationInsightsConfiguration.
	/// </summary>
	public class SpecificApplicationInsightsConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SpecificApplicationInsightsConfiguration"/> class.
		/// </summary>
		public SpecificApplicationInsightsConfiguration()
		{
			// Queries starts empty so callers can enumerate or add without a null check. An
			// explicit JSON null for Queries still sets it to null.
			this.Queries = new List<KustoQuery>();
		}

        /// <summary>
        /// Gets or sets the instrumentation key.
        /// </summary>
        /// <value>The instrumentation key.</value>
        public string InstrumentationKey { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the queries.
		/// </summary>
		/// <value>The queries.</value>
		public List<KustoQuery> Queries { get; set; }
	}
}
