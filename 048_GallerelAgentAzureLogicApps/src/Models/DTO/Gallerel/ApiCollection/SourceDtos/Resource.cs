using System;
using System.Runtime.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos
{
	/// <summary>
	/// This is mandatory values.
	/// </summary>
	public class Resource
	{
		/// <summary>
		/// Name of the Resource
		/// </summary>
		[DataMember(IsRequired = true)]
		public string Name { get; set; }

		/// <summary>
		/// Description of the Resource.
		/// </summary>
		[DataMember(IsRequired = false)]
		public string Description { get; set; }

		/// <summary>
		/// Id of the custom category instance.
		/// </summary>
		[DataMember(IsRequired = false)]
		public int CategoryId { get; set; }

		/// <summary>
		/// Id of the custom Application instance.
		/// </summary>
		[DataMember(IsRequired = false)]
		public int ApplicationId { get; set; }

		/// <summary>
		/// The status of the Resource
		/// 
		/// Possible values:
		/// * <see cref="ResourceStatusCode.Fail" />
		/// * <see cref="ResourceStatusCode.Queue"/>
		/// * <see cref="ResourceStatusCode.Running"/>
		/// * <see cref="ResourceStatusCode.Success"/>
		/// * <see cref="ResourceStatusCode.Stopped"/>
		/// * <see cref="ResourceStatusCode.Paused"/>
		/// * <see cref="ResourceStatusCode.Suspended"/>
		/// * <see cref="ResourceStatusCode.Terminated"/>
		/// * <see cref="ResourceStatusCode.Unknown"/>
		/// * <see cref="ResourceStatusCode.Other"/>
		/// </summary>
		[DataMember(IsRequired = true)]
		public ResourceStatusCode StatusCode { get; set; }

		/// <summary>
		/// An optional LogText. If this property is set it will be linked in the frontend.
		/// </summary>
		[DataMember(IsRequired = false)]
		public string LogText { get; set; }

		/// <summary>
		/// An optional ErrorCode. If this property is set it will be shown in the frontend.
		/// </summary>
		[DataMember(IsRequired = false)]
		public int ErrorCode { get; set; }

		/// <summary>
		/// Gets values as a string.
		/// </summary>
		public override string ToString()
		{
			// The status is written by its enum name. A value with no named member comes out
			// empty, and the value shown for it is lost.
			return $"Name='{this.Name}', Description=='{this.Description}', ApplicationId=='{this.ApplicationId}', CategoryId=='{this.CategoryId}', StatusCode=='{Enum.GetName(typeof(ResourceStatusCode), this.StatusCode)}', LogText=='{this.LogText}', ErrorCode=='{this.ErrorCode}'";
		}
	}
}
