/*
 * Defines the fixed set of monitoring categories, each with an id, a display name and a
 * description, and resolves an id to its name. GetCategories lists the instance's fields in a set
 * order. A static table, built from a separate instance when the type is initialized, serves every
 * name lookup.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.Services;

public class CategoryTypeService : ICategoryTypeService
{
   /// <summary>
   /// The fields are public and writable, but an edit reaches only GetCategories on that same
   /// instance, never the name lookups.
   /// </summary>
   public CategoryDto Agent = new()
   {
      CategoryId = 64,
      Name = "Non-Events",
      Description = "Configure the agent at runtime."
   };

   public CategoryDto FullInterval = new()
   {
      CategoryId = 1,
      Name = "Full Interval",
      Description = "Check the number of logged messages in the Log View against user-defined Min/Max thresholds."
   };

   public CategoryDto PartialInterval = new()
   {
      CategoryId = 2,
      Name = "Partial Interval",
      Description = "Check partial intervals within the Full Interval configuration."
   };

   public CategoryDto PartialIntervalMultipleDays = new()
   {
      CategoryId = 32,
      Name = "Partial Interval - Multiple Days",
      Description = "Check Partial Intervals across multiple days within the Full Interval configuration."
   };

   public CategoryDto PartialIntervalSlidingWindow = new()
   {
      CategoryId = 3,
      Name = "Partial Interval - Sliding Window",
      Description = "Check a Sliding Interval within the Partial Interval configuration."
   };

   public CategoryDto PartialIntervalSlidingWindowMultipleDays = new()
   {
      CategoryId = 16,
      Name = "Partial Interval - Sliding Window - Multiple Days",
      Description = "Check a Sliding Interval over selected days within the Partial Interval configuration."
   };

   public CategoryDto MonthlyInterval = new()
   {
      CategoryId = 4,
      Name = "Monthly Interval",
      Description = "Check Monthly Intervals."
   };

   public CategoryDto AckNak = new()
   {
      CategoryId = 8,
      Name = "ACK/NAK",
      Description = "Use ACK to indicate successful message transmission or handling, and NAK to indicate failure."
   };

   public CategoryDto AiDiagnostics = new()
   {
      CategoryId = 100,
      Name = "AI Diagnostics",
      Description = "AI-based diagnostics and log analysis"
   };

   /// <summary>
   /// ToDictionary throws on a duplicate id, which would fail type initialization. A new category
   /// needs an unused id and an entry in GetCategories before it can be resolved by name.
   /// </summary>
   private static readonly Dictionary<int, string> NamesById =
      new CategoryTypeService().GetCategories().ToDictionary(category => category.CategoryId, category => category.Name);

   /// <summary>
   /// An id missing from the table, such as 5, yields 'unknown (5)' instead of throwing.
   /// </summary>
   public static string NameOf(int categoryId) =>
      NamesById.TryGetValue(categoryId, out var name) ? name : $"unknown ({categoryId})";

   public string GetCategoryName(int categoryId) => NameOf(categoryId);

   /// <summary>
   /// Each call builds a new list from the current field values.
   /// </summary>
   public IEnumerable<CategoryDto> GetCategories()
   {
      return
      [
         Agent,
         FullInterval,
         PartialInterval,
         PartialIntervalMultipleDays,
         PartialIntervalSlidingWindow,
         PartialIntervalSlidingWindowMultipleDays,
         MonthlyInterval,
         AckNak,
         AiDiagnostics
      ];
   }
}
