namespace Gallerel.Agent.Azure.Settings.Certificates
{
	using System.Collections.Generic;

	/// <summary>
	/// Certificate thresholds in days default to 14 for warning and 7 for error, so the error
	/// threshold is the smaller count. Exclusion filters start empty.
	/// </summary>
	public class CertificateConfiguration
	{
		/// <summary>
		/// Gets or sets whether certificate monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;
		
		/// <summary>
		/// Gets or sets the Certificate Monitor description.
		/// </summary>
		public string Description { get; set; } = string.Empty;
		
		/// <summary>
		/// Gets or sets the warning threshold in days.
		/// </summary>
		public int WarningLimit { get; set; } = 14;
		
		/// <summary>
		/// Gets or sets the error threshold in days.
		/// </summary>
		public int ErrorLimit { get; set; } = 7;
		
		/// <summary>
		/// Gets or sets certificate exclusion filters.
		/// </summary>
		public List<CertificateExcludeFilter> ExcludeFilters { get; set; } = new List<CertificateExcludeFilter>();
	}
}
