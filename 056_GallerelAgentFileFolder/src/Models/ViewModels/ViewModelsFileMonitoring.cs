using System.ComponentModel;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.FileFolder.Models.ViewModels
{
    /// <summary>
    /// FilesDetailsViewModel.
    /// </summary>
    public class FilesDetailsViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilesDetailsViewModel"/> class.
        /// </summary>
        public FilesDetailsViewModel()
        {
            // Files, Applications and Pagination are created here so a new model never holds null
            // for them, and a view can iterate or read them at once. The string properties default
            // to empty for the same reason. FilterSizeEnabled, MinSize and MaxSize are typed as
            // object and stay null until assigned.
            Files = new List<FileRowViewModel>();
            // Applications starts empty, so a select list built from it has no options until the
            // caller fills it.
            Applications = new List<FormSelectValue>();
            // A new PaginationViewModel has Page, NumberOfPages and both item counts at 0 and an
            // empty Pages list, so it describes no pages. OrderIcon shows the descending icon only
            // for ByModifiedDateDescending. Every other Sort value, including the default, shows
            // "fa-sort-up".
            Pagination = new PaginationViewModel();
        }

        /// <summary>
        /// Gets or sets the time evaluation type.
        /// </summary>
        /// <value>
        /// The time evaluation type.
        /// </value>
        public string TimeEvaluationType { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>
        /// The name of the category.
        /// </value>
        public string CategoryName { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets a list of file rows to display.
        /// </summary>
        /// <value>
        /// The files.
        /// </value>
        public List<FileRowViewModel> Files { get; set; }
        /// <summary>
        /// Gets or sets the warning time span.
        /// </summary>
        /// <value>
        /// The warning time span.
        /// </value>
        public string WarningTimeSpan { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the error time span.
        /// </summary>
        /// <value>
        /// The error time span.
        /// </value>
        public string ErrorTimeSpan { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>
        /// The host.
        /// </value>
        public string Host { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>
        /// The sort.
        /// </value>
        public FileOrder Sort { get; set; }
        /// <summary>
        /// Gets the order icon.
        /// </summary>
        /// <value>
        /// The order icon.
        /// </value>
        public string OrderIcon { get { return Sort == FileOrder.ByModifiedDateDescending ? "fa-sort-down" : "fa-sort-up"; } }
        /// <summary>
        /// Gets or sets the pagination view model.
        /// </summary>
        /// <value>
        /// The pagination.
        /// </value>
        public PaginationViewModel Pagination { get; set; }
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public string Filter { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets a value indicating whether [count evaluation enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [count evaluation enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool CountEvaluationEnabled { get; set; }
        /// <summary>
        /// Gets or sets the warning count.
        /// </summary>
        /// <value>
        /// The warning count.
        /// </value>
        public int WarningCount { get; set; }
        /// <summary>
        /// Gets or sets the error count.
        /// </summary>
        /// <value>
        /// The error count.
        /// </value>
        public int ErrorCount { get; set; }
        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        public string ApplicationName { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the root folder.
        /// </summary>
        /// <value>
        /// The root folder.
        /// </value>
        public string RootFolder { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets a value indicating whether [include child folders].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include child folders]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeChildFolders { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether filter exists.
        /// </summary>
        /// <value>
        ///   <c>true</c> if filter exists; otherwise, <c>false</c>.
        /// </value>
        public bool FilterExists { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [filter size enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [filter size enabled]; otherwise, <c>false</c>.
        /// </value>
        public object FilterSizeEnabled { get; set; }
        /// <summary>
        /// Gets or sets the minimum size.
        /// </summary>
        /// <value>
        /// The minimum size.
        /// </value>
        public object MinSize { get; set; }
        /// <summary>
        /// Gets or sets the maximum size.
        /// </summary>
        /// <value>
        /// The maximum size.
        /// </value>
        public object MaxSize { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is dfs share.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is is dfs share; otherwise, <c>false</c>.
        /// </value>
        public bool IsDFSShare { get; set; }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public NFSLibrary.NFSClient.NFSVersion Version { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [use priviliged ports].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use priviliged ports]; otherwise, <c>false</c>.
        /// </value>
        public bool UsePrivilegedPorts { get; set; }
        /// <summary>
        /// Gets or sets an action name.
        /// </summary>
        /// <value>
        /// The name of the action.
        /// </value>
        public string ActionName { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the type of the evaluation.
        /// </summary>
        /// <value>
        /// The type of the evaluation.
        /// </value>
        public string EvaluationType { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the connection mode.
        /// </summary>
        /// <value>
        /// The connection mode.
        /// </value>
        public string ConnectionMode { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the encryption mode.
        /// </summary>
        /// <value>
        /// The encryption mode.
        /// </value>
        public string EncryptionMode { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets a value indicating whether [isedit mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [isedit mode]; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditMode { get; set; }
        /// <summary>
        /// Gets or sets the success message.
        /// </summary>
        /// <value>
        /// The success message.
        /// </value>
        public string SuccessMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the warning message.
        /// </summary>
        /// <value>
        /// The warning message.
        /// </value>
        public string WarningMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>
        /// The applications.
        /// </value>
        public List<FormSelectValue> Applications { get; set; }
    }

    /// <summary>
    /// SaveConfigurationDto.
    /// </summary>
    public class SaveConfigurationDto
    {
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the error time span.
        /// </summary>
        /// <value>
        /// The error time span.
        /// </value>
        public string ErrorTimeSpan { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the warning time span.
        /// </summary>
        /// <value>
        /// The warning time span.
        /// </value>
        public string WarningTimeSpan { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets a value indicating whether [count evaluation enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [count evaluation enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool CountEvaluationEnabled { get; set; }
        /// <summary>
        /// Gets or sets the error count.
        /// </summary>
        /// <value>
        /// The error count.
        /// </value>
        public int ErrorCount { get; set; }
        /// <summary>
        /// Gets or sets the warning count.
        /// </summary>
        /// <value>
        /// The warning count.
        /// </value>
        public int WarningCount { get; set; }
        /// <summary>
        /// Gets or sets the success message.
        /// </summary>
        /// <value>
        /// The success message.
        /// </value>
        public string SuccessMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the warning message.
        /// </summary>
        /// <value>
        /// The warning message.
        /// </value>
        public string WarningMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// FormSelectValue.
    /// </summary>
    public class FormSelectValue
    {
        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        public string Attributes { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the display value.
        /// </summary>
        /// <value>
        /// The display value.
        /// </value>
        public string DisplayValue { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// PageViewModel.
    /// </summary>
    public class PageViewModel
    {
        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        /// <value>
        /// The page number.
        /// </value>
        public int PageNumber { get; set; }
        /// <summary>
        /// Gets or sets the active class.
        /// </summary>
        /// <value>
        /// The active class.
        /// </value>
        public string ActiveClass { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; } = string.Empty;
    }

    /// <summary>
    /// PaginationViewModel.
    /// </summary>
    public class PaginationViewModel
    {
        /// <summary>
        /// Gets or sets the current page.
        /// </summary>
        /// <value>
        /// The page.
        /// </value>
        public int Page { get; set; }
        /// <summary>
        /// Gets or sets the number of pages.
        /// </summary>
        /// <value>
        /// The number of pages.
        /// </value>
        public int NumberOfPages { get; set; }
        /// <summary>
        /// Gets or sets the total number of items available.
        /// </summary>
        /// <value>
        /// The total number of items available.
        /// </value>
        public int TotalNumberOfItemsAvailable { get; set; }
        /// <summary>
        /// Gets or sets the number of items shown.
        /// </summary>
        /// <value>
        /// The number of items shown.
        /// </value>
        public int ShowingNumberOfItems { get; set; }
        /// <summary>
        /// Gets or sets the pages.
        /// </summary>
        /// <value>
        /// The pages.
        /// </value>
        public List<PageViewModel> Pages { get; set; } = new List<PageViewModel>();
    }
}
