using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Item in a GeneratorContractChecklist.
    /// </summary>
    [Serializable()]
    public class GeneratorContractItem
    {
        /// <summary>
        /// Gets or sets the lower-case dotted key for the item.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the display title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this item must be present.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this item is present.
        /// </summary>
        public bool Present { get; set; }
    }

    /// <summary>
    /// Read-only generator contract checklist DTO.
    /// </summary>
    [Serializable()]
    public class GeneratorContractChecklist
    {
        /// <summary>
        /// Evidence source used when the profile was produced from generated lineage.
        /// </summary>
        public const string LineageSource = "Lineage";

        /// <summary>
        /// Evidence source used when the profile was inferred by a legacy heuristic.
        /// </summary>
        public const string InferredSource = "Inferred";

        /// <summary>
        /// Gets or sets the generator identifier.
        /// </summary>
        public string Generator { get; set; }

        /// <summary>
        /// Gets or sets the generator profile kind.
        /// </summary>
        public string ProfileKind { get; set; }

        /// <summary>
        /// Gets or sets the evidence source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the discovered checklist items.
        /// </summary>
        public List<GeneratorContractItem> Items { get; set; } = new List<GeneratorContractItem>();

        /// <summary>
        /// Gets a value indicating whether this checklist was produced from generated lineage.
        /// </summary>
        public bool IsBinding => string.Equals(this.Source, LineageSource, StringComparison.Ordinal);

        /// <summary>
        /// Gets the missing required item keys.
        /// </summary>
        public List<string> MissingRequired => this.Items.Where(item => item.Required && !item.Present).Select(item => item.Key).ToList();

        /// <summary>
        /// Gets a value indicating whether every required item is present.
        /// </summary>
        public bool IsSatisfied => this.Items.All(item => !item.Required || item.Present);
    }
}
