namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// A documentation health check ID.
    /// </summary>
    public enum DocumentationHealthRule : byte
    {
        /// <summary>An article link that points at a soft-deleted or missing Article.</summary>
        BrokenReference = 1,

        /// <summary>A content part whose PartToAppendId points at a deleted template part.</summary>
        DanglingContentPart = 2,

        /// <summary>A required profile part that carries neither a snippet reference nor author content.</summary>
        EmptyRequiredPart = 3,

        /// <summary>A stale Article.</summary>
        Stale = 4,

        /// <summary>An orphan snippet.</summary>
        OrphanSnippet = 5,

        /// <summary>An item with an empty list of tags.</summary>
        Untagged = 6,

        /// <summary>A template that is never used.</summary>
        NeverUsedTemplate = 7,

        /// <summary>A soft-deleted article.</summary>
        SoftDeleted = 8,

        /// <summary>An orphan link.</summary>
        OrphanLink = 9,
        Broken = BrokenReference,
        DriftedGenerated = 10,
        SensitiveAtSource = 11,
    }
}
