using System.Collections.Generic;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>The searchable documents loaded from the Config database, with the real number that matched.</summary>
public sealed class ContentSearchCandidateSet
{
    /// <summary>Gets the documents, capped by the scope.</summary>
    public List<SearchableDocument> Documents { get; set; } = new();

    /// <summary>Gets the number of documents that would have matched without the cap.</summary>
    public int TotalCandidates { get; set; }

    /// <summary>Gets a value indicating whether more documents matched than were returned.</summary>
    public bool Truncated => TotalCandidates > Documents.Count;
}
