using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface for configuration item that has "DELETED" and "ACTIVE" states as well as Created, CreatedBy, Changed and ChangedBy properties. 
/// </summary>
/// <remarks>Used by <see cref="IntegrationItem">IntegrationItem</see> and <see cref="Contract">Contract</see> objects.</remarks>
public interface IConfigActiveDeletedItem : IConfigDeletedItem
{
    /// <summary>
    /// "Active" state marker.
    /// </summary>
    bool IsActive { get; set; }
}
