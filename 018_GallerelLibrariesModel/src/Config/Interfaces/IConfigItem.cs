using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface for all base configuration items
/// </summary>
public interface IConfigItem
{
    /// <summary>
    /// Get the type of config item type, <see cref="ConfigItemTypes">ConfigItemTypes</see> object.
    /// </summary>
    /// <returns>An object of <see cref="ConfigItemTypes">ConfigItemTypes</see> enum type.</returns>
    ConfigItemTypes GetConfigItemType();

    /// <summary>
    /// Returns the surrogate id of the config item, primary key in database.
    /// </summary>
    /// <returns>When object is saved to database, an integer value.</returns>
    int? GetItemId();
}
