namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// The Repository right a C4 use needs on an entity.
/// </summary>
public enum C4RepositoryRightKind
{
    Read,
    Create,
    Modify
}
