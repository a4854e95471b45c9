namespace Gallerel.Agent.Azure.Settings.Limits
{
	/// <summary>
	/// Pair of integer warning and error thresholds; both default to zero.
	/// </summary>
	public class Limit
	{
		/// <summary>
		/// Gets or sets the warning threshold.
		/// </summary>
		public int Warning { get; set; }

		/// <summary>
		/// Gets or sets the error threshold.
		/// </summary>
		public int Error { get; set; }
	}
}
