namespace Gallerel.Libraries.Model.Config.Interfaces;

/// <summary>
/// Interface IStandardItem is the base interface for all configuration object in Gallerel.
/// Gives common features.
/// </summary>
/// <seealso cref="IConfigActiveDeletedItem" />
public interface IStandardItem : IConfigActiveDeletedItem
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
