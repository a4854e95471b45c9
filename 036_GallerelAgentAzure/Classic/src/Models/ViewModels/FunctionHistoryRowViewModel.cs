using System;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Models a single row in a Azure WebJob History view model.
	/// </summary>
	public class FunctionHistoryRowViewModel
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		public string OperationId { get; set; }

		/// <summary>
		/// Gets or sets the full path.
		/// </summary>
		/// <value>
		/// The full path.
		/// </value>
		public string FullPath { get; set; }

		/// <summary>
		/// Gets the full path encoded.
		/// </summary>
		/// <value>
		/// The full path encoded.
		/// </value>
		public string FullPathEncoded => System.Web.HttpUtility.UrlEncode(FullPath);

		/// <summary>
		/// Gets the date time UTC.
		/// </summary>
		/// <value>
		/// The date time UTC.
		/// </value>
		public string DateTimeUTC => DateTime.ToString("g");

		/// <summary>
		/// Gets or sets the date time.
		/// </summary>
		/// <value>
		/// The date time.
		/// </value>
		public System.DateTime DateTime { get; set; }

		/// <summary>
		/// Gets or sets the duration.
		/// </summary>
		/// <value>
		/// The duration.
		/// </value>
		public string Duration { get; set; }

		/// <summary>
		/// Gets or sets the duration title.
		/// </summary>
		/// <value>
		/// The duration title.
		/// </value>
		public string DurationTitle { get; set; }

		/// <summary>
		/// Gets or sets the invocation identifier.
		/// </summary>
		/// <value>
		/// The invocation identifier.
		/// </value>
		public string InvocationId { get; set; }

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		public bool Status { get; set; }

		/// <summary>
		/// Gets or sets the status code.
		/// </summary>
		/// <value>
		/// The status code.
		/// </value>
		public int StatusCode { get; set; }

		/// <summary>
		/// Gets the custom run status.
		/// </summary>
		/// <value>
		/// The custom run status.
		/// </value>
		public RunStatus CustomRunStatus
		{
			get
			{
				// Only the boolean Status decides the result; StatusCode is not consulted. A new
				// RunStatus is created on every read.
				if (Status)
				{
					return new RunStatus("Success", "fa-circle-check text-success");
				}
				else
				{
					return new RunStatus("Failed", "fa-times-circle text-danger");
				}
			}
		}
	}
}
