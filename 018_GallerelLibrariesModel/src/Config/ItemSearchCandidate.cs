/*
 * Carries one candidate row from the item search. The row holds the item's type, id, names, parent
 * id, sort weight, change time and deleted flag, plus the tags and metadata values found for it.
 * TotalCandidates repeats the size of the whole candidate set on every row of a page.
 */
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// SQL Server-evaluated candidate row from ItemSearch. Pre-relevance ranking; consumer drops false-positives via RelevanceFilter.
    /// </summary>
    [Serializable]
    public class ItemSearchCandidate
    {
        /// <summary>
        /// Stable synthetic key for the client-side pagination dedup dictionary.
        /// </summary>
        public int RowId { get; set; }
        public ConfigItemTypes Type { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string AlternativeName { get; set; }
        public string Description { get; set; }
        public int? ParentId { get; set; }
        public int SortWeight { get; set; }
        public DateTime Changed { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Tags and MetadataValues start as empty lists, so readers need no null check unless a
        /// caller assigns null.
        /// </summary>
        public List<ContentSearchCandidateTag> Tags { get; set; } = new List<ContentSearchCandidateTag>();
        public List<ContentSearchCandidateMetadata> MetadataValues { get; set; } = new List<ContentSearchCandidateMetadata>();
        /// <summary>
        /// Full candidate-set size before SQL pagination. Same value on every row in a page; lets the consumer locate any row by absolute index on hydrate.
        /// </summary>
        public int TotalCandidates { get; set; }
    }
}
