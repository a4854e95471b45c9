using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>What a content search looks in, and how much it is allowed to return.</summary>
public sealed class ContentSearchScope
{
    /// <summary>Gets the document types searched. An empty list searches every type.</summary>
    public List<ArticleDocumentType> DocumentTypes { get; set; } = new();

    /// <summary>Gets or sets the search words.</summary>
    public IReadOnlyList<string> Words { get; set; } = Array.Empty<string>();

    /// <summary>Gets or sets a value indicating whether document titles and section names are searched.</summary>
    public bool SearchTitles { get; set; } = true;

    /// <summary>Gets or sets a value indicating whether the document bodies are searched.</summary>
    public bool SearchContent { get; set; } = true;

    /// <summary>Gets or sets a value indicating whether tags and metadata are searched.</summary>
    public bool SearchMetadata { get; set; }

    /// <summary>Gets or sets a value indicating whether soft-deleted documents are searched too.</summary>
    public bool IncludeDeleted { get; set; }

    /// <summary>Gets or sets the largest number of documents returned.</summary>
    public int MaxDocuments { get; set; } = 2000;

    /// <summary>Gets the asset kinds, empty to leave asset references out.</summary>
    public List<AssetKind> AssetKinds { get; set; } = new();
}
