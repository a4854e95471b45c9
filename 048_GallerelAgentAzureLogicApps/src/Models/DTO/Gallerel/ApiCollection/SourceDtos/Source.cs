using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Application = Gallerel.Contracts.Agent.Source.ApplicationDto;
using Category = Gallerel.Contracts.Agent.Source.CategoryDto;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos
{
	/// <summary>
	/// This is mandatory values.
	/// </summary>
	public class Source
    {
		/// <summary>
		/// Creates the instance of its self.
		/// </summary>
		public Source()
		{
			// All three lists start empty so callers can add to them at once, without a null check
			// first.
			Categories = new List<Category>();
			Applications = new List<Application>();
			Resources = new List<Resource>();
		}

		/// <summary>
		/// Name of Environment
		/// </summary>
		[DataMember(IsRequired = true)]
		public string Environment { get; set; }

		/// <summary>
		/// Name of Server
		/// </summary>
		[DataMember(IsRequired = true)]
		public string Server { get; set; }

		/// <summary>
		/// Agent Version
		/// </summary>
		[DataMember(IsRequired = true)]
		public string Version { get; set; }

		/// <summary>
		/// Type of agent type instance.
		/// </summary>
		[DataMember]
		public string AgentType { get; set; }

		/// <summary>
		/// Applications, Categories and Resources are not required and may be sent empty.
		/// </summary>
		[DataMember(IsRequired = false)]
		public List<Application> Applications { get; set; }

		[DataMember(IsRequired = false)]
		public List<Category> Categories { get; set; }

		[DataMember(IsRequired = false)]
		public List<Resource> Resources { get; set; }

		/// <summary>
		/// This is a flags value, so checks go through HasFlag and more than one extension can be
		/// set at a time.
		/// </summary>
		[DataMember(IsRequired = false)]
		public SourceExtensions Extensions { get; set; } 

		/// <summary>
		/// Is this type of Agent supporting Metrics/Telemetry collection. Default false. If true, Gallerel will check for possible Metrics/Telemetry data under each Resource.
		/// </summary>
		[DataMember(IsRequired = false)]
		[DefaultValue(false)]
		[System.Obsolete("Will be removed in later version use ( Extensions = SourceExtensions.Metrics )")]
		public bool IsSupportingMetrics { get { return Extensions.HasFlag(SourceExtensions.Metrics); } private set { } }

		/// <summary>
		/// Gets values as a string.
		/// </summary>
		public override string ToString()
		{
			// Each set flag adds its own "Name=Yes, " part. With no flags the result is
			// "Extensions=[]", and with flags the last part keeps its trailing ", " before the
			// "]".
			var extensions = "Extensions=[";

			if (Extensions.HasFlag(SourceExtensions.Metrics))
			{
				extensions += "Metrics=Yes, ";
			}

			if (Extensions.HasFlag(SourceExtensions.DynamicValues))
			{
				extensions += "DynamicValues=Yes, ";
			}

			extensions += "]";

			return $"Source information Agent Type='{this.AgentType}', Server='{this.Server}', Environment='{this.Environment}', Version='{this.Version}', {extensions}";
		}
	}
}
