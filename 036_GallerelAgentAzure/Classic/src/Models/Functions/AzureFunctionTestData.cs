using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Functions
{
	/// <summary>
	/// AzureFunctionTestData.
	/// </summary>
	public class AzureFunctionTestData
	{
		/// <summary>
		/// Gets or sets the body.
		/// </summary>
		public string Body { get; set; }

		/// <summary>
		/// Gets or sets the headers.
		/// </summary>
		public List<object> Headers { get; set; }

		/// <summary>
		/// Gets or sets the method.
		/// </summary>
		public string Method { get; set; }

		/// <summary>
		/// Gets or sets the query string parameters.
		/// </summary>
		public List<object> QueryStringParams { get; set; }
	}
}
