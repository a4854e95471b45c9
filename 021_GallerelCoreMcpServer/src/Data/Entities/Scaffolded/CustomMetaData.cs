using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Custom metadata definition; RepositoryTypes is a flag set of the repository item types it applies to.
/// </summary>
public class CustomMetaData
{
    public int CustomMetaDataId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int DataType { get; set; }

    public int RepositoryTypes { get; set; }

    public int RepositoryTypesRequired { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }
}
