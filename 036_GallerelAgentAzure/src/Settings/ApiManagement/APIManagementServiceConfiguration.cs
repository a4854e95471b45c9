namespace Gallerel.Agent.Azure.Settings.ApiManagement
{
	using System.Collections.Generic;

	/// <summary>
	/// Global API Management monitoring configuration.
	/// Controls which API Management instances and APIs are monitored via Azure Monitor metrics.
	/// </summary>
	public class APIManagementServiceConfiguration
	{
		/// <summary>
		/// Gets or sets whether API Management monitoring is enabled globally.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Gets or sets the description for this monitoring set.
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets exclusion filters for API Management instances.
		/// Instances matching any enabled filter will be excluded from monitoring.
		/// </summary>
		public List<ApiManagementExcludeFilter> ExcludeFilters { get; set; } = new List<ApiManagementExcludeFilter>();

		/// <summary>
		/// Gets or sets specific API Management service configurations with custom thresholds.
		/// Kept for backward compatibility during migration.
		/// </summary>
		public List<ApiManagementService> Services { get; set; } = new List<ApiManagementService>();

		/// <summary>
		/// Gets or sets certificate monitoring configuration.
		/// Controls expiration monitoring for certificates used in API Management.
		/// </summary>
		public ApiManagementCertificateConfig Certificates { get; set; } = new ApiManagementCertificateConfig();
	}

	/// <summary>
	/// Specific API Management service configuration.
	/// </summary>
	public class ApiManagementService
	{
		/// <summary>
		/// Gets or sets the API Management service name.
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets specific API configurations.
		/// </summary>
		public List<ApiManagementSpecificApi> SpecificConfigurations { get; set; } = new List<ApiManagementSpecificApi>();
	}

	/// <summary>
	/// Settings for APIs within an API Management instance.
	/// </summary>
	public class ApiManagementSpecificApi
	{
		/// <summary>
		/// Gets or sets the API name or path.
		/// </summary>
		public string Name { get; set; } = string.Empty;
	}
}
