/*
 * Claim is a ConfigActiveDeletedItem that holds a role-claim key, value and description. It
 * overrides the type and id accessors so shared code can identify it.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents the Role-Claim object in the database.
/// </summary>
public class Claim : ConfigActiveDeletedItem
{
   /// <summary>
   /// Gets or sets Claim Id.
   /// </summary>
   public int? ClaimId { get; set; }

   /// <summary>
   /// Gets or sets the claim key.
   /// </summary>
   public String? Key { get; set; }

   /// <summary>
   /// Gets or sets the claim value.
   /// </summary>
   public String? Value { get; set; }
   /// <summary>
   /// Gets or sets the claim description.
   /// </summary>
   public String? Description { get; set; }

   /// <summary>
   /// Get the DatabaseItemType.
   /// </summary>
   /// <returns><see cref="ConfigItemTypes"/>.</returns>
   public override ConfigItemTypes GetConfigItemType()
   {
      // Always returns Claim as the item type for this class.
      return ConfigItemTypes.Claim;
   }

   /// <inheritdoc />
   public override int? GetItemId()
   {
      // Returns ClaimId as the generic item id. It is null while ClaimId is unset.
      return ClaimId;
   }
}
