namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Applies parsed C4 import results to the Gallerel repository.
/// Creates Articles, Articles_Repository links, and resource relations for parsed diagram elements.
/// </summary>
public interface IC4ImportApplyService
{
    /// <summary>
    /// Applies a parsed C4 diagram model by creating article/link/relation data.
    /// </summary>
    /// <param name="request">The user-confirmed source of truth for apply operation.</param>
    /// <param name="correlationId">Correlation ID for audit logging.</param>
    /// <param name="iconComponentTypeMap">
    /// Optional map of icon hint key → C4 component type ID, resolved from persisted
    /// <see cref="IC4ComponentTypeService"/> rows. When provided, nodes whose
    /// <c>ExtractedIconUrl</c> matches a key in this map use the persisted type ID instead
    /// of the auto-detected <c>IconHintLibrary</c> value. When null or a matching key is absent,
    /// the auto-detected value is preserved unchanged.
    /// </param>
    /// <returns>Apply summary with created/updated item counts and mapping details.</returns>
    Task<C4ImportApplyResult> ApplyAsync(C4ImportApplyRequest request, Guid correlationId, IReadOnlyDictionary<string, int> iconComponentTypeMap = null);
}
