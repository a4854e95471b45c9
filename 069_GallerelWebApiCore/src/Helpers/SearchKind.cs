using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.Helpers;

/// <summary>
/// One searchable resource kind.
/// </summary>
/// <param name="Key">The kind's key.</param>
/// <param name="Type">The configuration item type behind the kind.</param>
/// <param name="DocumentType">The <see cref="ArticleDocumentType"/> of the kind, or null when it has none.</param>
/// <param name="Name">The display name shown in the Kind picker.</param>
/// <param name="Group">The grouping label in the Kind picker.</param>
/// <param name="CanEdit">Whether items of this kind can be edited.</param>
public sealed record SearchKind(
    string Key,
    ConfigItemTypes Type,
    ArticleDocumentType? DocumentType,
    string Name,
    string Group,
    bool CanEdit = false)
{
  /// <summary>
  /// The <see cref="SearchKindCatalog"/> section this kind belongs to, by its group label.
  /// </summary>
  public string Section => SearchKindCatalog.SectionOf(this.Group);
}
