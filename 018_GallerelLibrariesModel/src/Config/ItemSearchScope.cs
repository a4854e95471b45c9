/*
 * Describes what an item search should match: LIKE patterns, config type numbers, which sources to
 * search, deleted and role filters, a result cap and a C4 diagram set scope.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Searches ConfigModel items by free-text pattern with per-source toggles; returns ids + weights, not full objects.
    /// </summary>
    public class ItemSearchScope
    {
        /// <summary>
        /// Lists start empty, only name searching is on, and MaxItems is 2000 when a scope is
        /// created, so a caller sets only the switches it needs.
        /// </summary>
        public List<string> LikePatterns { get; set; } = new List<string>();
        public List<int> ConfigTypes { get; set; } = new List<int>();
        public bool SearchNames { get; set; } = true;
        public bool SearchDescriptions { get; set; }
        public bool SearchTags { get; set; }
        public bool ReturnTags { get; set; }
        public bool SearchMetadata { get; set; }
        public bool IncludeDeleted { get; set; }
        public bool ExcludeDefaults { get; set; }
        public List<int> RoleIds { get; set; } = new List<int>();
        public bool AllResources { get; set; }
        /// <summary>
        /// Defence-in-depth cap on the number of returned items.
        /// </summary>
        public int MaxItems { get; set; } = 2000;
        public C4DiagramSetScope C4DiagramSets { get; set; }

    }
}
