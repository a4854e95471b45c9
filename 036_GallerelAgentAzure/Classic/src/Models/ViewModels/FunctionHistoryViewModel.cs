using Gallerel.Agent.Azure.Models.Functions;

using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
	/// <summary>
	/// Complex type that models a Azure System WebJob history.
	/// </summary>
	/// <seealso cref="Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel" />
	public class FunctionHistoryViewModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FunctionHistoryViewModel" /> class.
		/// </summary>
		public FunctionHistoryViewModel()
		{
			// Pagination and Rows start non-null so the view can render before any history is
			// loaded.
			Pagination = new PaginationViewModel();
			Rows = new List<FunctionHistoryRowViewModel>();
		}

		/// <summary>
		/// Specifies since when there are errors. Local time.
		/// </summary>
		/// <value>
		/// The clear date time UTC formatted.
		/// </value>
		public string ClearDateTimeUTCFormatted { get; set; }

		/// <summary>
		/// Rows
		/// </summary>
		/// <value>
		/// The rows.
		/// </value>
		public List<FunctionHistoryRowViewModel> Rows { get; set; }

		/// <summary>
		/// Controls the sort order of the list. Either ASC or DESC
		/// </summary>
		/// <value>
		/// The sort.
		/// </value>
		public Order Sort { get; set; }

		/// <summary>
		/// Gets the order icon.
		/// </summary>
		/// <value>
		/// The order icon.
		/// </value>
		public string OrderIcon
		{
			get
			{
				// Ascending maps to the down caret; any other value maps to the up caret.
				if (Sort == Order.Asceding)
				{
					return "fa-caret-down";
				}

				return "fa-caret-up";
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is failed category.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is failed category; otherwise, <c>false</c>.
		/// </value>
		public bool IsFailedCategory { get; set; }

		/// <summary>
		/// Gets or sets the look back intervals.
		/// </summary>
		/// <value>
		/// The look back intervals.
		/// </value>
		public List<InputValue> LookBackIntervals { get; internal set; }

		/// <summary>
		/// Gets or sets the selected look back time span value.
		/// </summary>
		/// <value>
		/// The selected look back time span value.
		/// </value>
		public int SelectedLookBackTimeSpanValue { get; internal set; }

		/// <summary>
		/// Gets or sets the name of the configuration.
		/// </summary>
		/// <value>
		/// The name of the configuration.
		/// </value>
		public string ConfigurationName { get; internal set; }

		/// <summary>
		/// Gets or sets the name of the site.
		/// </summary>
		/// <value>
		/// The name of the site.
		/// </value>
		public string SiteName { get; internal set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is webjob running now.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is webjob running now; otherwise, <c>false</c>.
		/// </value>
		public bool State { get; internal set; }

		/// <summary>
		/// Gets or sets the web site link to azure portal.
		/// </summary>
		/// <value>
		/// The web site link to azure portal.
		/// </value>
		public string WebSiteLinkToAzurePortal { get; internal set; }

		/// <summary>
		/// Gets or sets the language.
		/// </summary>
		/// <value>
		/// The language.
		/// </value>
		public string Language { get; internal set; }

		/// <summary>
		/// Gets or sets the instrumentation key.
		/// </summary>
		/// <value>
		/// The instrumentation key.
		/// </value>
		public string InstrumentationKey { get; internal set; }

		/// <summary>
		/// Gets or sets the clear date time.
		/// </summary>
		/// <value>
		/// The clear date time.
		/// </value>
		public object ClearDateTime { get; internal set; }

		/// <summary>
		/// Gets or sets the clear date time UTC.
		/// </summary>
		/// <value>
		/// The clear date time UTC.
		/// </value>
		public object ClearDateTimeUTC { get; internal set; }

		/// <summary>
		/// Gets or sets a value indicating whether [search result is not limited].
		/// </summary>
		/// <value>
		///   <c>true</c> if [search result is not limited]; otherwise, <c>false</c>.
		/// </value>
		public bool SearchResultIsNotLimited { get; internal set; }
		
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public string Description { get; internal set; }
		
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		public string Title { get; internal set; }

		/// <summary>
		/// Gets or sets the name of the prefix.
		/// </summary>
		/// <value>
		/// The name of the prefix.
		/// </value>
		public string NamePrefix { get; set; }

		/// <summary>
		/// Gets or sets the specific function setting.
		/// </summary>
		/// <value>
		/// The specific function setting.
		/// </value>
		public SpecificFunctionSetting SpecificFunctionSetting { get; set; }
	}
}
