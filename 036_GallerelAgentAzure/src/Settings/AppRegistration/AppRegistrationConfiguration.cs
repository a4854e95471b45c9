namespace Gallerel.Agent.Azure.Settings.AppRegistration
{
	using System.Collections.Generic;

	/// <summary>
	/// App registration thresholds in days: 14 for warning and 7 for error. CertificateThresholds
	/// is created up front, so it is non-null after construction unless reassigned.
	/// </summary>
	public class AppRegistrationConfiguration
	{
		/// <summary>
		/// Gets or sets whether App Registration monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the App Registration Monitor description.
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
		/// Gets or sets certificate monitoring settings.
		/// </summary>
		public CertificateThresholdsConfiguration CertificateThresholds { get; set; } = new CertificateThresholdsConfiguration();
	}

	/// <summary>
	/// Certificate checks for app registrations are off by default, unlike
	/// CertificateConfiguration, which starts enabled. The day thresholds still default to 14 and
	/// 7, and the filter list starts empty.
	/// </summary>
	public class CertificateThresholdsConfiguration
	{
		/// <summary>
		/// Gets or sets whether certificate monitoring is enabled.
		/// </summary>
		public bool Enabled { get; set; } = false;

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
		public List<Gallerel.Agent.Azure.Settings.Certificates.CertificateExcludeFilter> ExcludeFilters { get; set; } = new List<Gallerel.Agent.Azure.Settings.Certificates.CertificateExcludeFilter>();
	}
}
