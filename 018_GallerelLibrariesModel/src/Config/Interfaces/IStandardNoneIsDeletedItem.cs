namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface <see cref="IStandardNoneIsDeletedItem"/> is the base interface for all configuration object in Gallerel that is not deletable.
/// Gives common features.
/// </summary>
public interface IStandardNoneIsDeletedItem : IConfigCreatedChangedItem
{
    /// <summary>
    /// Human readable name of item
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Human readable description of item
    /// </summary>
    string Description { get; set; }

    /// <summary>
    /// Optional website reference on items
    /// </summary>
    string WebSite { get; set; }
}
