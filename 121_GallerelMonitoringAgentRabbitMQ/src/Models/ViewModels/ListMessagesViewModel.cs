/*
 * Holds one page of queue messages for display, with the queue name, paging, sort order and
 * threshold values.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.RabbitMQ.Models.ViewModels
{
	public class ListMessagesViewModel
	{
		/// <summary>
		/// Both collections are set here, so a new instance never has a null message list or
		/// pagination.
		/// </summary>
		public ListMessagesViewModel()
		{
			Pagination = new PaginationViewModel();
			Messages = new List<ListMessagesRowViewModel>();
		}

		public string Name { get; set; }

		public List<ListMessagesRowViewModel> Messages { get; set; }

		public PaginationViewModel Pagination { get; set; }

		public Order Sort { get; set; }

		/// <summary>
		/// Any Sort other than ASC gives the descending icon.
		/// </summary>
		public string OrderIcon 
		{ 
			get 
			{
				if (Sort == Order.ASC)
				{
					return "fa-sort-asc";
				}
				else
				{
					return "fa-sort-desc";
				}
			} 
		}

		public int WarningLimit { get; set; }

		public int ErrorLimit { get; set; }

		public string WarningTimeSpan { get; set; }

		public string ErrorTimeSpan { get; set; }
	}
}
