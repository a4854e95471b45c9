using Gallerel.Libraries.Model.Log;

namespace Gallerel.WebClientCore.Models
{
	/// <summary>
	/// View model for LogAudit search results.
	/// </summary>
	public class LogAuditSerachReslutViewModel
	{
		/// <summary>
		/// The collection of LogAudit entries that were found.
		/// </summary>
		public List<LogAudit> LogAudits { get; set; }

		/// <summary>
		/// Get the total number of items available.
		/// </summary>
		public long TotalNumberOfItemsAvailable { get; set; }

		/// <summary>
		/// The count of items found in the current page.
		/// </summary>
		public int NumberOfItemsFound { get; set; }

		/// <summary>
		/// The current page number.
		/// </summary>
		public int Page { get; set; }

		/// <summary>
		/// Requested number of items to take.
		/// </summary>
		public int NumberOfItems { get; set; }

		/// <summary>
		/// URI on how to copy this search
		/// </summary>
		public string CopyApiUrl { get; internal set; }

		/// <summary>
		/// CorrelationId of search
		/// </summary>
		public string CorrelationId { get; internal set; }

		/// <summary>
		/// Is this view in modal?
		/// </summary>
		public bool IsInModal { get; internal set; }

		/// <summary>
		/// Name of the environment
		/// </summary>
		public string Name { get; set; }
	}
}
