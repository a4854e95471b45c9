/*
 * Defines the fixed monitoring categories as CategoryDto objects and maps a category id to its
 * display name. GetCategories returns the instance's objects in a fixed order. The static NameOf
 * looks names up in a dictionary built once, at type initialization, from a separate instance's
 * GetCategories, and GetCategoryName only forwards to NameOf.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.NonEvents.Services
{
	/// <summary>
    /// Provides the monitoring categories of the Non-Events agent and their display names.
    /// </summary>
    public class CategoryTypeService : ICategoryTypeService
	{
		/// <summary>
		/// These are public mutable fields, not properties, and every CategoryTypeService instance
		/// gets its own CategoryDto objects. Changing one on an instance alters what that
		/// instance's GetCategories returns, but never the names NameOf reports.
		/// </summary>
		public CategoryDto Agent = new CategoryDto
		{
			CategoryId = 64,
			Name = "Non-Events",
			Description = "Configure the agent at runtime."
		};

		/// <summary>
		/// Category for a Full Interval
        /// </summary>
        public CategoryDto FullInterval = new CategoryDto
        {
        	CategoryId = 1,
        	Name = "Full Interval",
        	Description = "Check the number of logged messages in the Log View against user-defined Min/Max thresholds."
        };

        /// <summary>
        /// Category for a Partial Interval
        /// </summary>
        public CategoryDto PartialInterval = new CategoryDto
        {
        	CategoryId = 2,
        	Name = "Partial Interval",
        	Description = "Check partial intervals within the Full Interval configuration."
        };
        
		/// <summary>
		/// Category for a Partial Interval multiple days
		/// </summary>
		public CategoryDto PartialIntervalMultipleDays = new CategoryDto
		{
			CategoryId = 32,
			Name = "Partial Interval - Multiple Days",
			Description = "Check Partial Intervals across multiple days within the Full Interval configuration."
		};
        
        /// <summary>
        /// Category for a PartialIntervalSlidingWindow
        /// </summary>
        public CategoryDto PartialIntervalSlidingWindow = new CategoryDto
        {
        	CategoryId = 3,
        	Name = "Partial Interval - Sliding Window",
        	Description = "Check a Sliding Interval within the Partial Interval configuration."
        };
        
        /// <summary>
        /// Category for a PartialIntervalSlidingWindow Multiple Days
        /// </summary>
        public CategoryDto PartialIntervalSlidingWindowMultipleDays = new CategoryDto
        {
        	CategoryId = 16,
        	Name = "Partial Interval - Sliding Window - Multiple Days",
        	Description = "Check a Sliding Interval over selected days within the Partial Interval configuration."
        };
        
		/// <summary>
        /// Category for a Monthly Interval
        /// </summary>
        public CategoryDto MonthlyInterval = new CategoryDto
        {
        	CategoryId = 4,
        	Name = "Monthly Interval",
        	Description = "Check Monthly Intervals."
        };
        
        /// <summary>
        /// Category for Acknowledge / No-Acknowledge
        /// </summary>
        public CategoryDto AckNak = new CategoryDto
        {
        	CategoryId = 8,
        	Name = "ACK/NAK",
        	Description = "Use ACK to indicate successful message transmission or handling, and NAK to indicate failure."
        };

        /// <summary>
        /// Category for AI Diagnostics
        /// </summary>
        public CategoryDto AiDiagnostics = new CategoryDto
        {
            CategoryId = 100,
            Name = "AI Diagnostics",
            Description = "AI-based diagnostics and log analysis"
        };

        // Non-Events agent category IDs → display names. See CategoryDto.CategoryId (int).
        private static readonly Dictionary<int, string> NamesById =
            new CategoryTypeService().GetCategories().ToDictionary(category => category.CategoryId, category => category.Name);

        /// <summary>
        /// The display name of the given Non-Events category. Falls back to "unknown (id)" for
        /// unknown categories.
        /// Call as CategoryTypeService.NameOf(categoryId).
        /// </summary>
        public static string NameOf(int categoryId)
            => NamesById.TryGetValue(categoryId, out var name) ? name : $"unknown ({categoryId})";

        /// <summary>
        /// Ignores this instance's fields and reads the static map. For example, 100 gives "AI
        /// Diagnostics" and an unlisted 5 gives "unknown (5)".
        /// </summary>
        public string GetCategoryName(int categoryId) => NameOf(categoryId);

        /// <summary>
        /// Returns the same objects held in the fields, so a caller that edits a returned
        /// CategoryDto also edits this instance's field.
        /// </summary>
        public IEnumerable<CategoryDto> GetCategories()
		{
			// Every id in this list must stay unique. The static name map is built from it with
			// ToDictionary, which throws on a duplicate key during type initialization and makes
			// every static use of the class fail.
			return [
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
}
