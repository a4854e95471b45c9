namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Defines the type of resolution for an entity match conflict.
/// </summary>
public enum C4ImportConflictResolutionType
{
    /// <summary>Used existing entity with matching slug (correct case).</summary>
    UseExisting = 1,
    /// <summary>Auto-creating new entity due to slug-only match with case mismatch.</summary>
    CreateNew = 2,
    /// <summary>Entity not found for import — diagram will be saved as draft linked to Import Fixes diagram set. Cannot be resolved.</summary>
    Unbound = 3,
    Create = CreateNew,
    Skip = 4,
    Override = 5
}
