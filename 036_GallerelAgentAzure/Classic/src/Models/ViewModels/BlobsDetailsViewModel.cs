/*
 * Carries the details page for one blob container: the blob rows, the sort order, the filter and
 * time thresholds, and the names used to label and link the container. Warning 1591 is switched
 * off so these public members need no XML docs.
 */
#pragma warning disable 1591

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	using System.Collections.Generic;

	/// <summary>
	/// Complex type that models details about selected Blob Container
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class BlobsDetailsViewModel : BaseViewModel
	{
		public BlobsDetailsViewModel()
		{
			// The list starts empty so the view can go through it even when no blob row is added.
			Blobs = new List<BlobRowViewModel>();
		}

		public string IncludeChildFoldersText { get; set; }
		public string Path { get; set; }
		public List<BlobRowViewModel> Blobs { get; set; }

		public Order Sort { get; set; }

		/// <summary>
		/// Order.Asceding gives fa-sort-up, and every other Sort value gives fa-sort-down.
		/// </summary>
		public string OrderIcon
		{
			get
			{
				if (Sort == Order.Asceding)
				{
					return "fa-sort-up";
				}

				return "fa-sort-down";
			}
		}

		public string Filter { get; set; }

		public string TimeEvaluationType { get; set; }
		public string WarningTimeSpan { get; set; }
		public string ErrorTimeSpan { get; set; }

		public object StorageConfigName { get; set; }
		public object StorageName { get; set; }

		public string Share { get; set; }

		public object Folder { get; set; }
		public string Description { get; set; }
		public string FolderLinkToAzurePortal { get; set; }
	}
}
#pragma warning restore 1591
