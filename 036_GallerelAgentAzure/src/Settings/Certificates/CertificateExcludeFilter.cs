namespace Gallerel.Agent.Azure.Settings.Certificates
{
	/// <summary>
	/// Certificate exclusion rule, also used by CertificateThresholdsConfiguration. A new filter
	/// starts Enabled with an empty pattern.
	/// </summary>
	public class CertificateExcludeFilter
	{
		/// <summary>
		/// Gets or sets whether the filter is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Regular expression filter to exclude certificates from monitoring.
		/// </summary>
		public string Filter { get; set; } = string.Empty;
	}
}
