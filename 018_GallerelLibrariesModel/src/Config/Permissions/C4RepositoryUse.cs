namespace Gallerel.Libraries.Model.Config.Permissions;

/// <summary>
/// What a caller does with C4 data; C4RepositoryAccessRule.GetMissing names the Repository
/// rights each use needs. The later names are the callers' names for the same three uses.
/// </summary>
public enum C4RepositoryUse
{
    Design,
    Import,
    Read,
    ReadC4 = Read,
    DesignC4 = Design,
    ImportC4 = Import,
    ApplyImport = Import,
    View = Read,
    Modify = Design,
    Manage = Design,
    Write = Design,
    Writable = Design,
    ReadWrite = Design,
    Mutate = Design,
    DiagramsManage = Design,
    Active = Read,
    Render = Read
}
