using Gallerel.Agent.Azure.Base.Models.Settings;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.Settings.Abstracts;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Functions
{
	/// <summary>
	/// FunctionConfiguration defines starting configuration.
	/// Implements the <see cref="Gallerel.Agent.Azure.Models.Settings.Abstracts.ExecutionAndDurationSettings" />
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.Settings.Abstracts.ExecutionAndDurationSettings" />
	public class FunctionConfiguration : ExecutionAndDurationSettings
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FunctionConfiguration"/> class.
		/// </summary>
		public FunctionConfiguration()
		{
			// Empty lists let callers add filters without null checks. Newtonsoft.Json fills these
			// existing lists, but an explicit JSON null replaces them with null.
			this.ExcludeFilters = new List<ExcludeFilter>();
			this.SpecificFunctions = new List<SpecificFunctionSetting>();
            // A new configuration keeps the look-back value P15M until deserialized settings
            // override it.
            this.LookbackTimeSpan = LookbackTimeSpanEnum.P15M;
        }

		/// <summary>
		/// Gets or sets a value indicating whether [azure monitoring is enabled].
		/// </summary>
		/// <value><c>true</c> if [azure monitoring is enabled]; otherwise, <c>false</c>.</value>
		public bool AzureMonitoringIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="FunctionConfiguration"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets the exclude filters.
		/// </summary>
		/// <value>The exclude filters.</value>
		public List<ExcludeFilter> ExcludeFilters { get; set; }

        /// <summary>
		/// Gets or sets the specific Functions.
		/// </summary>
		/// <value>The specific Functions.</value>
		public List<SpecificFunctionSetting> SpecificFunctions { get; set; }
    }
}
