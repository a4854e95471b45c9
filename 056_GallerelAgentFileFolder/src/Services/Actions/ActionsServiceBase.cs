using Gallerel.Agent.FileFolder.Models.ViewModels;
using Gallerel.Agent.FileFolder.Settings;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.FileFolder.Services.Actions;

/// <summary>
/// Base class for services storing shared methods.
/// </summary>
public abstract class ActionsServiceBase
{
    /// <summary>
    /// Get ApplicationId from settings based on CI_ApplicationName.
    /// </summary>
    /// <param name="settings">The settings model.</param>
    /// <param name="applicationName">The CI_ApplicationName from Gallerel.</param>
    /// <returns>The application's Id.</returns>
    protected static int GetApplicationId(AgentSettingsModel settings, string applicationName)
    {
        // Returns 0 for a blank name and for a name with no match, so callers must treat 0 as not
        // found.
        if (string.IsNullOrWhiteSpace(applicationName))
        {
            return 0;
        }

        // Try exact match first, then case-insensitive
        ApplicationConfig? applicationConfig = settings.Monitoring.Applications
            .FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.Ordinal))
            ?? settings.Monitoring.Applications
            .FirstOrDefault(a => string.Equals(a.Name, applicationName, StringComparison.OrdinalIgnoreCase));

        return applicationConfig?.ApplicationId ?? 0;
    }

    /// <summary>
    /// Creates a list of FormSelectValue for an HTML Create new instance form based on settings file.
    /// </summary>
    /// <param name="settings">The settings model.</param>
    /// <param name="selectedApplicationName">The already selected to mark as selected.</param>
    /// <returns>A list of FormSelectValue to be loaded as form select options in a View.</returns>
    protected static List<FormSelectValue> CreateViewModelApplicationsList(AgentSettingsModel settings, string selectedApplicationName)
    {
        // The empty-valued placeholder is always first and is selected only when no application
        // name is given.
        List<FormSelectValue> applicationsList = new()
        {
            new()
            {
                Value = string.Empty,
                DisplayValue = "Select Application",
                Attributes = string.IsNullOrEmpty(selectedApplicationName) ? "selected" : string.Empty
            }
        };

        foreach (ApplicationConfig application in settings.Monitoring.Applications)
        {
            applicationsList.Add(new()
            {
                Value = application.Name,
                DisplayValue = application.Name,
                Attributes = string.Equals(application.Name, selectedApplicationName, StringComparison.OrdinalIgnoreCase)
                    ? "selected" : string.Empty
            });
        }

        return applicationsList;
    }

    /// <summary>
    /// Generates paging buttons for a view.
    /// </summary>
    /// <param name="currentPage">The currently selected page number.</param>
    /// <param name="totalPages">Total number of pages.</param>
    /// <returns>List of buttons for page navigation.</returns>
    protected static List<PageViewModel> GeneratePages(int currentPage, int totalPages)
    {
        List<PageViewModel> pages = new()
        {
            new()
            {
                // The previous-arrow may carry page 0 when on page 1; it is only disabled, so
                // views must not follow it.
                PageNumber = currentPage - 1,
                DisplayName = "«",
                ActiveClass = currentPage <= 1 ? "disabled" : string.Empty
            },
            new()
            {
                PageNumber = 1,
                DisplayName = "1",
                ActiveClass = currentPage == 1 ? "active" : string.Empty
            }
        };

        // The window spans five pages each side of the current page, e.g. current 10 gives pages 5
        // to 15.
        int startPage = currentPage - 5;
        int endPage = currentPage + 5;

        // A leading ellipsis appears only when the window starts after page 2, so page 2 is never
        // hidden behind "..". Ellipsis entries use -1 as page number.
        if (startPage > 2)
        {
            pages.Add(new()
            {
                PageNumber = -1,
                DisplayName = "..",
                ActiveClass = "disabled"
            });
        }

        if (startPage <= 0)
        {
            // Near the start the window runs from page 2, since page 1 is always added above.
            for (int i = 2; i <= currentPage; i++)
            {
                pages.Add(new()
                {
                    PageNumber = i,
                    DisplayName = i.ToString(),
                    ActiveClass = currentPage == i ? "active" : string.Empty
                });
            }
        }
        else
        {
            // The total page is skipped here because it is appended once at the end; a start of 1
            // is moved to 2 to avoid repeating page 1.
            for (int i = startPage == 1 ? 2 : startPage; i <= currentPage; i++)
            {
                if (i != totalPages)
                {
                    pages.Add(new()
                    {
                        PageNumber = i,
                        DisplayName = i.ToString(),
                        ActiveClass = currentPage == i ? "active" : string.Empty
                    });
                }
            }
        }

        if (currentPage != totalPages)
        {
            if (endPage >= totalPages)
            {
                // When the window reaches the end, pages stop one short of the total, which the
                // final step adds.
                for (int i = currentPage + 1; i < totalPages; i++)
                {
                    pages.Add(new()
                    {
                        PageNumber = i,
                        DisplayName = i.ToString(),
                        ActiveClass = currentPage == i ? "active" : string.Empty
                    });
                }
            }
            else
            {
                for (int i = currentPage + 1; i <= endPage; i++)
                {
                    pages.Add(new()
                    {
                        PageNumber = i,
                        DisplayName = i.ToString(),
                        ActiveClass = currentPage == i ? "active" : string.Empty
                    });
                }
            }
        }

        // A trailing ellipsis appears only when at least one page lies between the window end and
        // the last page, e.g. total 20, window end 15.
        if (endPage < totalPages - 1)
        {
            pages.Add(new()
            {
                PageNumber = -1,
                DisplayName = "..",
                ActiveClass = "disabled"
            });
        }

        // The last page is added only when not already present and more than one page exists, so a
        // single-page list shows "1" once.
        if (totalPages > 1 && pages.All(p => p.PageNumber != totalPages))
        {
            pages.Add(new()
            {
                PageNumber = totalPages,
                DisplayName = totalPages.ToString(),
                ActiveClass = currentPage == totalPages ? "active" : string.Empty
            });
        }

        pages.Add(new()
        {
            PageNumber = currentPage + 1,
            DisplayName = "»",
            ActiveClass = currentPage >= totalPages ? "disabled" : string.Empty
        });

        return pages;
    }

    /// <summary>
    /// Retrieves folder name of full path but leaves out the rootFolder (observer).
    /// </summary>
    /// <param name="fullPath">Full path to document.</param>
    /// <param name="rootFolder">Root folder of observer.</param>
    /// <param name="fileName">The file name of the document.</param>
    /// <returns>The relative folder path as string.</returns>
    protected static string GetRelativeFolderPath(string fullPath, string rootFolder, string fileName)
    {
        // Cuts the file name off the end by length alone, keeping the separator before it, which
        // the final trim removes.
        string relativeFolderPath = fullPath.Length > fileName.Length
           ? fullPath[..^fileName.Length]
           : fullPath;

        // Remove rootFolder prefix if it exists
        if (relativeFolderPath.StartsWith(rootFolder, StringComparison.OrdinalIgnoreCase))
        {
            relativeFolderPath = relativeFolderPath[rootFolder.Length..];
        }

        return relativeFolderPath.Trim('\\', '/'); // Trim leading/trailing slashes
    }
}
