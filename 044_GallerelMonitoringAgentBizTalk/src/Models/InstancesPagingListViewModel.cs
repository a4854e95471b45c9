/*
 * View model for one paged list of service instances, holding the title, grouping, threshold,
 * pagination, page-size options, sort and filter state, and the rows. Several flags are computed
 * on each read from the rows or the pagination, so assigning Instances or Pagination is what
 * changes them. HasInstances reads the total from Pagination, not the rows on this page, so a page
 * past the end can report true with an empty Instances list.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Class InstancesPagingListViewModel.
	/// </summary>
	public class InstancesPagingListViewModel
	{
		public InstancesPagingListViewModel()
		{
			// Both lists start empty so the Any calls in ShowErrorColumns and ShowPendingJob have
			// a list to read; assigning null to Instances makes those properties throw
			// ArgumentNullException.
			this.Instances = new List<ServiceInstance>();
			this.PageSizes = new List<PageSizeOption>();
		}

		public string ApplicationName { get; set; }

		/// <summary>
		/// ServiceInstance.ToJsString computes this from ApplicationName on each read, so it
		/// follows later changes to ApplicationName.
		/// </summary>
		public string JsApplicationName
			=> ServiceInstance.ToJsString(this.ApplicationName);

		/// <summary>
		/// CategoryName, GroupName and InstancesThreshold have internal setters, so only this
		/// assembly fills them.
		/// </summary>
		public string CategoryName { get; internal set; }

		public string GroupName { get; internal set; }

		public List<ServiceInstance> Instances { get; set; }

		public CountAndTimeSpanThreshold InstancesThreshold { get; internal set; }

		public PaginationViewModel Pagination { get; set; }
		public string Title { get; set; }

		public string InstanceWord { get; set; }

		/// <summary>
		/// Page size currently applied to the instance list.
		/// </summary>
		public int PageSize { get; set; }

		/// <summary>
		/// Allowed page sizes shown to the operator in the page-size dropdown.
		/// </summary>
		public List<PageSizeOption> PageSizes { get; set; }

		/// <summary>
		/// Sort direction. False = newest first (descending), true = oldest first (ascending).
		/// </summary>
		public bool OldestFirst { get; set; }

		/// <summary>
		/// Sort identifier (<c>newest</c> or <c>oldest</c>) for deep-linking and bookmarks.
		/// </summary>
		public string Sort => this.OldestFirst ? "oldest" : "newest";

		/// <summary>
		/// Cross-page filter applied across Application, Receive Location, Send Port and Service Instance ID.
		/// </summary>
		public string Filter { get; set; }

		/// <summary>
		/// True when a filter is supplied so the input is initialised with the cached value.
		/// </summary>
		public bool IsFiltered => !string.IsNullOrEmpty(this.Filter);

		/// <summary>
		/// Age of the oldest instance currently shown, e.g. <c>15m 4s</c>, <c>3h 12m</c>, <c>5d 4h</c>.
		/// </summary>
		public string OldestAge { get; set; }

		/// <summary>
		/// Returns <c>true</c> when at least one instance is available.
		/// Used by the template to decide between the empty-state and table.
		/// </summary>
		public bool HasInstances => this.Pagination != null && this.Pagination.TotalNumberOfItemsAvailable > 0;

		/// <summary>
		/// True when at least one rendered instance has a populated error code or description.
		/// Drives the optional <c>Error Code</c> / <c>Error Description</c> columns.
		/// </summary>
		public bool ShowErrorColumns
			=> this.Instances.Any(i => !string.IsNullOrEmpty(i.ErrorCode) || !string.IsNullOrEmpty(i.ErrorDescription));

		/// <summary>
		/// True when at least one rendered instance shows a pending Admin Console background job.
		/// Drives the optional <c>Pending Job</c> column.
		/// </summary>
		public bool ShowPendingJob
			=> this.Instances.Any(i => !string.IsNullOrEmpty(i.PendingJob));
		/// <summary>
		/// The caller sets ShowRetry and ShowSchedule, whereas the error and pending-job flags are
		/// derived from the rows.
		/// </summary>
		public bool ShowRetry { get; set; }
		public bool ShowSchedule { get; set; }
	}
}
