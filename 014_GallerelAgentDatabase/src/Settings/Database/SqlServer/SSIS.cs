/*
 * Models SSIS monitoring as a tree: one switch over projects identified by folder and project
 * name, each holding packages by name. Validation runs from the top into every project, and all
 * levels write to one shared error list. Projects and packages store an optional clear time as
 * text, which is parsed only when asked for and gives null when it can't be read.
 */
using System.ComponentModel.DataAnnotations;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

/// <summary>
/// Configuration for SSIS monitoring.
/// </summary>
public class SSIS
{
    public bool Enabled { get; set; } = false;

    public List<SSISProject> SSISProjects { get; set; } = new();

    public bool IsValid(List<Error> errors)
    {
        // When monitoring is off, projects are not checked and the result is true even if the list
        // already holds errors.
        if (!Enabled)
        {
            return true;
        }

        if (SSISProjects != null && SSISProjects.Count > 0)
        {
            foreach (var SSISProject in SSISProjects)
            {
                // Null entries are skipped, and each project's return value is ignored because the
                // outcome is read from the shared list.
                SSISProject?.IsValid(errors);
            }
        }
        // Any error in the list makes this false, including errors added before this call.
        return errors.Count == 0;
    }

    public static SSIS DefaultSettings()
    {
        return new SSIS()
        {
            Enabled = true,
            SSISProjects = new List<SSISProject>()
        };
    }

    internal SSISProject? GetSSISProject(string folderName, string projectName)
    {
        // Both names must match ignoring case, and null entries are skipped. With duplicates the
        // first in list order wins, and null is returned when the list is null or nothing matches.
        return SSISProjects?.FirstOrDefault(p => p != null && String.Equals(p.FolderName, folderName, StringComparison.OrdinalIgnoreCase) && String.Equals(p.ProjectName, projectName, StringComparison.OrdinalIgnoreCase));
    }
}

/// <summary>
/// Configuration for specific SSIS Project monitoring.
/// </summary>
public class SSISProject
{
    public bool Enabled { get; set; } = false;

    public string ProjectName { get; set; } = String.Empty;
    public string FolderName { get; set; } = String.Empty;
    public string Description { get; set; } = String.Empty;

    /// <summary>
    /// Global clear button datetime for all packages in this project
    /// Does manual clear implicitly.
    /// </summary>
    public string ClearDateTime { get; set; } = String.Empty;

    public DateTimeOffset? GetClearDateTime()
    {
        // Text that cannot be parsed gives null instead of throwing, so callers must treat null as
        // no clear time.
        if (DateTimeOffset.TryParse(ClearDateTime, out DateTimeOffset dt))
        {
            return dt;
        }
        else
        {
            // If parsing fails, return null
            return null;
        }
    }
    public List<SSISProjectPackage> Packages { get; set; } = new();

    public static SSISProject DefaultSettings()
    {
        return new SSISProject
        {
            Enabled = true,
            Packages = new List<SSISProjectPackage>()
        };
    }

    public bool IsValid(List<Error> errors)
    {
        // An enabled project adds no errors of its own here, so it returns false only when the
        // list already holds errors.
        if (!Enabled)
        {
            return true;
        }


        return errors.Count == 0;
    }
}

public class SSISProjectPackage
{
    public bool Enabled { get; set; } = false;
    public string PackageName { get; set; } = String.Empty;

    /// <summary>
    /// Clear button datetime for this package
    /// Does manual clear implicitly.
    /// </summary>
    public string ClearDateTime { get; set; } = String.Empty;

    public DateTimeOffset? GetClearDateTime()
    {
        // Same parsing rule as the project clear time, applied to this single package.
        if (DateTimeOffset.TryParse(ClearDateTime, out DateTimeOffset dt))
        {
            return dt;
        }
        else
        {
            // If parsing fails, return null
            return null;
        }
    }
    public static SSISProjectPackage DefaultSettings()
    {
        return new SSISProjectPackage
        {
            Enabled = true
        };
    }

    public static SSISProjectPackage DefaultSettings(string packageName, DateTime clearTime)
    {
        return new SSISProjectPackage
        {
            Enabled = true,
            PackageName = packageName,
            ClearDateTime = clearTime.ToString("O")
        };
    }
}
