/*
 * Holds the item type, the names of the two compared items and three state flags for an import
 * comparison view. It has no logic.
 */
namespace Gallerel.WebClientCore.Models;

public class ImportComparerViewModel
{
    public string? Type { get; set; }
    public string? ThisName { get; set; }
    public string? OtherName { get; set; }
    public bool Locked { get; set; }
    public bool IsEdit { get; set; }
    public bool IsAfterImport { get; set; }
}
