/*
 * Carries the details page for one file share folder: the file rows, the sort order, the filter,
 * the warning and error time spans, and the share, folder and storage names that label the page.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Complex type that models details about a selected FileShare
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class FilesDetailsViewModel : BaseViewModel
	{
		public FilesDetailsViewModel()
		{
			// Files starts empty so the view can list it before any row is added.
			Files = new List<FileRowViewModel>();
		}

		public string Path { get; set; }
		public List<FileRowViewModel> Files { get; set; }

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
		public string IncludeChildFoldersText { get; set; }
		public string Share { get; set; }
		public string Folder { get; set; }
		public string Description { get; set; }
		public string StorageConfigName { get; set; }
		public string StorageName { get; set; }
	}
}
