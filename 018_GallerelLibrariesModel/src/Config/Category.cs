/*
 * Category is a MonitorItem that carries a nullable CategoryId, its MonitorAgent and an optional
 * list of Articles, and it reports its own config item type.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents the Category-object in the database.
/// </summary>
[global::System.Serializable]
public class Category : MonitorItem
{
   /// <summary>
   /// Constructor.
   /// </summary>
   public Category() : base() { }

   /// <summary>
   /// Gets or sets Category Id.
   /// </summary>
   public int? CategoryId { get; set; }

   /// <summary>
   /// See <see cref="MonitorAgent"/>.
   /// </summary>
   public MonitorAgent MonitorAgent { get; set; }

   /// <summary>
   /// Gets or sets list of Articles.
   /// </summary>
   public List<Article>? Articles { get; set; }

   /// <summary>
   /// Get the DatabaseItemType.
   /// </summary>
   /// <returns><see cref="ConfigItemTypes"/>.</returns>
   public override ConfigItemTypes GetConfigItemType()
   {
      // Always returns Category, so code that holds the item only as a MonitorItem can still tell
      // what kind it is.
      return ConfigItemTypes.Category;
   }
}
