/*
 * Builds the category list the agent reports. The categories configured under Monitoring are
 * copied field by field into CategoryDto, followed by four fixed categories held as get-only
 * properties. Settings are read through IOptionsMonitor on each call, so a changed configuration
 * appears in the next list.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.FileFolder.Services;

/// <summary>
/// The user-defined categories of the settings (SMB folders name one of them) followed by the
/// fixed protocol categories.
/// </summary>
public class CategoryTypeService(IOptionsMonitor<AgentSettingsModel> settings) : ICategoryTypeService
{
    /// <summary>
    /// Configured categories come first, in settings order. Duplicates are not removed, so a
    /// configured CategoryId equal to a fixed one appears twice. With nothing configured, only the
    /// four fixed categories are returned.
    /// </summary>
    public IEnumerable<CategoryDto> GetCategories() =>
        [.. settings.CurrentValue.Monitoring.Categories.Select(c => new CategoryDto { CategoryId = c.CategoryId, Name = c.Name, Description = c.Description }),
            SshSftp, FtpFtps, Nfs, AiDiagnostics];

    public CategoryDto SshSftp { get; } = new()
    {
        CategoryId = FileFolderCategories.SshSftp,
        Name = FileFolderCategoryNames.SshSftp,
        Description = "SSH File Transfer Protocol (SFTP) is a network protocol that enables file access, transfer, and management over any reliable data stream."
    };

    public CategoryDto FtpFtps { get; } = new()
    {
        CategoryId = FileFolderCategories.FtpFtps,
        Name = FileFolderCategoryNames.FtpFtps,
        Description = "File Transfer Protocol (FTP) is a standard network protocol used to transfer files between a client and a server over a computer network."
    };

    public CategoryDto Nfs { get; } = new()
    {
        CategoryId = FileFolderCategories.Nfs,
        Name = FileFolderCategoryNames.Nfs,
        Description = "NFS"
    };

    public CategoryDto AiDiagnostics { get; } = new()
    {
        CategoryId = 100,
        Name = "AI Diagnostics",
        Description = "AI-based diagnostics and log analysis"
    };
}
