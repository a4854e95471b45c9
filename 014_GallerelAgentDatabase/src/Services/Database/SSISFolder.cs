/*
 * Models an SSIS catalog as three nested levels: folders contain projects and projects contain
 * packages, with EntryPoint marking a package as a project entry point.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class SSISFolder
{
    public long FolderId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; }

    /// <summary>
    /// Child lists start empty, so callers can append without a null check.
    /// </summary>
    public List<SSISProjectInfo> Projects { get; set; } = [];
}

public class SSISProjectInfo
{
    public long ProjectId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; }

    public long ProjectVersionLsn { get; set; }

    public List<SSISPackageInfo> Packages { get; set; } = [];
}

public class SSISPackageInfo
{
    public long PackageId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; }

    public bool EntryPoint { get; set; }
}
