/*
 * Holds the state of a Kusto query page: the saved queries, the last command and its output, and
 * the response tables.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
	using Gallerel.Agent.Azure.Models.Data;
	using System.Collections.Generic;
    using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;

    public class ExecuteKustoQueryViewModel : BaseViewModel
	{
		public string ApplicationName { get; set; }
		public string InstrumentationKey { get; set; }
		public bool IsResponse { get; set; }
		public string KustoQueryName { get; set; }
		public string LastCommand { get; set; }
		public string LastOutput { get; set; }
		public List<KustoQuery> Queries { get; set; }
        public string ResourceName { get; set; }
		public List<Table> Tables { get; set; }
		/// <summary>
		/// Only code in the same assembly can set Description, while views can read it.
		/// </summary>
		public string Description { get; internal set; }
    }
}
