using Gallerel.Libraries.Model.Config.Types;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface for plugin item
/// </summary>
public interface ICustomMetaDataItem : IStandardItem
{
    /// <summary>
    /// Collection of client defined metadata.
    /// </summary>
    List<CustomMetaData> CustomMetaDatas { get; set; }

    /// <summary>
    /// Indicates the type of plugins this item represents.
    /// </summary>
    CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType();
}
