namespace Gallerel.Libraries.Core;

/// <summary>What writing one generated document did.</summary>
public enum GeneratedDocumentOutcome
{
    SkippedDeleted,
    Skipped,
    Retired,
    Created,
    Updated,
    Unchanged,
    DeletedByUser,
    Failed,
    Pending,
}
