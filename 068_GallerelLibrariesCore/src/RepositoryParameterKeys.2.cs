namespace Gallerel.Libraries.Core;

/// <summary>
/// These names are the keys used for repository parameter lookups, such as
/// RepositoryParameterManager.GetByKey.
/// </summary>
public static class RepositoryParameterKeys
{
    #region Automapping Operations

    /// <summary>
    /// The four automapping keys differ only in the item type named in the suffix.
    /// </summary>
    public static readonly string AutomappingOperationsOnIntegrations = "AutomappingOperationsOnIntegrations";
    public static readonly string AutomappingOperationsOnServices = "AutomappingOperationsOnServices";
    public static readonly string AutomappingOperationsOnContracts = "AutomappingOperationsOnContracts";
    public static readonly string AutomappingOperationsOnSystems = "AutomappingOperationsOnSystems";

    #endregion

    /// <summary>
    /// The key of the repository parameter that controls the order in which
    /// navigation contexts list configuration items by type. Stored as a JSON
    /// array of integer RepositoryType ids, e.g. <c>[0,1,2,3,4,5]</c>.
    /// </summary>
    public static readonly string RepositoryTypesOrder = "RepositoryTypesOrder";
}
