/*
 * Detects when a posted Custom Metadata change would remove options or repository types that items
 * still hold values for, and reports each case as a UI blocker. FindBlockers compares the stored
 * and posted definitions against usage rows. It yields one blocker per removed option that is in
 * use and one per usage row of a removed repository type. DescribeUses formats the per-repository
 * counts. The exception carries such a list, and its Blockers is non-null whichever constructor
 * builds it.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// A single reason why a Custom Metadata change would orphan existing stored values.
/// </summary>
public class CustomMetaDataInUseBlocker
{
   /// <summary>
   /// UI friendly title, e.g. "Option 'Red'" or "Repository Type 'Logs'".
   /// </summary>
   public string Title
   {
      get; set;
   }

   /// <summary>
   /// UI friendly details, e.g. "Used by Contracts (12), Integrations (4)".
   /// </summary>
   public string Message
   {
      get; set;
   }
}

/// <summary>
/// Thrown when a Custom Metadata change would orphan values still stored on items. Carries one
/// <see cref="CustomMetaDataInUseBlocker"/> per removed option and removed repository type.
/// </summary>
public class CustomMetaDataInUseException : Exception
{
   /// <summary>
   /// The blockers. Never null.
   /// </summary>
   public IReadOnlyList<CustomMetaDataInUseBlocker> Blockers { get; }

   public CustomMetaDataInUseException(string customMetaDataName, IReadOnlyList<CustomMetaDataInUseBlocker> blockers) : base($"Custom Metadata '{customMetaDataName}' was not saved: items still use what the change removes. Remove the values from those items first, or keep an option as deleted.")
   {
      // A null list becomes an empty array, so callers can enumerate Blockers without a null
      // check.
      Blockers = blockers ?? Array.Empty<CustomMetaDataInUseBlocker>();
   }

   /// <summary>
   /// Passes an empty name, so the message quotes an empty Custom Metadata name.
   /// </summary>
   public CustomMetaDataInUseException() : this(string.Empty, Array.Empty<CustomMetaDataInUseBlocker>())
   {
   }

   /// <summary>
   /// This constructor and the next keep the given message and always carry no blockers.
   /// </summary>
   public CustomMetaDataInUseException(string message) : base(message)
   {
      Blockers = Array.Empty<CustomMetaDataInUseBlocker>();
   }

   public CustomMetaDataInUseException(string message, Exception innerException) : base(message, innerException)
   {
      Blockers = Array.Empty<CustomMetaDataInUseBlocker>();
   }
}

/// <summary>
/// Decides whether a Custom Metadata change would orphan already stored values.
/// </summary>
public static class CustomMetaDataInUseGuard
{
   /// <summary>
   /// Only Dropdown, Multi Select Dropdown and Multi Drag multi Select Dropdown have options (CustomValueId).
   /// </summary>
   public static bool HasOptions(CustomMetaDataType dataType) => dataType is CustomMetaDataType.Dropdown
       or CustomMetaDataType.Multi_Select_Dropdown or CustomMetaDataType.Multi_Drag_multi_Select_Dropdown;

   /// <summary>
   /// Compares the stored Custom Metadata with the posted change. Options are matched by CustomValueId to make
   /// renames safe; removed options and removed repository types produce one blocker each, describing where value is used.
   /// </summary>
   public static List<CustomMetaDataInUseBlocker> FindBlockers(CustomMetaData stored, CustomMetaData posted, IEnumerable<CustomValueUse> uses)
   {
      List<CustomMetaDataInUseBlocker> blockers = new List<CustomMetaDataInUseBlocker>();

      // With either definition missing there is nothing to compare, so no blockers are reported.
      if ((stored == null) || (posted == null))
      {
         return blockers;
      }

      // One summary row per locked option (with value) and repository.
      List<CustomValueUse> used = (uses ?? Array.Empty<CustomValueUse>()).ToList();

      // Tested against the posted data type. If either option list is null, the whole option pass
      // is skipped and only repository types are checked.
      if (HasOptions(posted.DataType) && (posted.CustomValues != null) && (stored.CustomValues != null))
      {
         // Posted options without an id cannot match a stored one, so only the ids are kept.
         HashSet<int> postedIds = posted.CustomValues
             .Where(cv => cv.CustomValueId.HasValue)
             .Select(cv => cv.CustomValueId.Value)
             .ToHashSet();

         // An option counts as removed only if it has an id that is missing from the post, so a
         // rename keeps it, and stored options without an id are never reported. Example: stored
         // ids 1, 2, 3 with posted 1, 3 yields option 2.
         foreach (CustomValue option in stored.CustomValues.Where(cv => cv.CustomValueId.HasValue && !postedIds.Contains(cv.CustomValueId.Value)))
         {
            // Rows with a zero item count do not lock the option.
            List<CustomValueUse> lockers = used
                .Where(u => u.CustomValueId == option.CustomValueId && u.ItemCount > 0)
                .ToList();

            if (lockers.Count > 0)
            {
               blockers.Add(new CustomMetaDataInUseBlocker
               {
                  Title = $"Option '{option.Value}'",
                  Message = $"Used by {DescribeUses(lockers)}"
               });
            }
         }
      }

      // These are the flags set in stored but not in posted. Example: stored A|B with posted A
      // leaves B.
      CustomMetaDataRepositoryTypes removed = stored.RepositoryTypes & ~posted.RepositoryTypes;

      // Only rows with no CustomValueId describe whole-repository use. A row matches if its type
      // shares any bit with removed, each matching row with items gives its own blocker, and the
      // blockers are ordered by the numeric enum value.
      foreach (CustomValueUse use in used.Where(u => u.CustomValueId == null && u.ItemCount > 0 && (removed & u.RepositoryType) != 0).OrderBy(u => (int)u.RepositoryType))
      {
         string repositoryName = CustomMetaDataRepositoryTypePermissions.GetDisplayName(use.RepositoryType);

         blockers.Add(new CustomMetaDataInUseBlocker
         {
            Title = $"Repository Type '{repositoryName}'",
            Message = $"{repositoryName} ({use.ItemCount}) have values for this Custom Metadata"
         });
      }

      return blockers;
   }

   /// <summary>
   /// Orders by the numeric repository type and joins "Name (count)" entries with commas, so two
   /// rows give something like "X (12), Y (4)". An empty input gives an empty string.
   /// </summary>
   public static string DescribeUses(IEnumerable<CustomValueUse> uses) =>
       string.Join(", ", uses.OrderBy(u => (int)u.RepositoryType).Select(u => $"{CustomMetaDataRepositoryTypePermissions.GetDisplayName(u.RepositoryType)} ({u.ItemCount})"));
}
