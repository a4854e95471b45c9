namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents grouped navigation links by semantic relation type.
/// </summary>
[global::System.Serializable]
public class C4ViewModeGroupedLinksModel
{
   /// <summary>
   /// Gets parent links.
   /// </summary>
   public List<C4ViewModeGroupedLinkEntryModel> Parent { get; init; } = [];

   /// <summary>
   /// Gets child links.
   /// </summary>
   public List<C4ViewModeGroupedLinkEntryModel> Children { get; init; } = [];

   /// <summary>
   /// Gets sibling links.
   /// </summary>
   public List<C4ViewModeGroupedLinkEntryModel> Sibling { get; init; } = [];

   /// <summary>
   /// Gets alternate/custom links.
   /// </summary>
   public List<C4ViewModeGroupedLinkEntryModel> Alternate { get; init; } = [];
}
