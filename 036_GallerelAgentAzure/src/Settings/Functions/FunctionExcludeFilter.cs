namespace Gallerel.Agent.Azure.Settings.Functions
{
	/// <summary>
	/// Function exclusion rule. A new filter starts Enabled with an empty pattern.
	/// </summary>
	public class FunctionExcludeFilter
	{
		/// <summary>
		/// Gets or sets whether the filter is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Regular expression filter to exclude functions from monitoring.
		/// </summary>
		public string Filter { get; set; } = string.Empty;
	}
}
