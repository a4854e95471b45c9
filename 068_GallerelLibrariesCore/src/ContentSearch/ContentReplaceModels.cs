/*
 * Shapes passed between the browser, ContentReplaceManager and the store for a content replace. A
 * ContentReplaceQuery comes in, and each ReplaceableDocument the store loads holds
 * ReplaceableFields keyed either as the body or by part id. The preview answers with nested
 * document and field results that list replaceable occurrences and manual matches. To apply, the
 * browser sends ContentReplaceSelections that carry only an article id, the stamp and occurrence
 * ids. It gets back one ContentReplaceDocumentResult per document inside a
 * ContentReplaceApplyResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch
{
   /// <summary>
   /// What arrives from the browser to start a content replace.
   /// </summary>
   public sealed class ContentReplaceQuery
   {
      /// <summary>The text to search for.</summary>
      public string Text { get; set; } = string.Empty;

      /// <summary>
      /// Defaults to a phrase search. The manager parses this and the other query options once per
      /// preview or apply.
      /// </summary>
      public ContentSearchMode Mode { get; set; } = ContentSearchMode.Phrase;
      /// <summary>
      /// The replacement arrives with the query, not with the selections, so apply computes the new
      /// text on the server from this value.
      /// </summary>
      public string Replacement { get; set; } = string.Empty;

      public bool MatchCase { get; set; }
      /// <summary>
      /// Both flags are copied into the search query by ToSearchQuery and are evaluated again on
      /// every apply.
      /// </summary>
      public bool WholeWord { get; set; }

      /// <summary>
      /// Empty means the three kinds that can be replaced in.
      /// </summary>
      public List<ArticleDocumentType> DocumentTypes { get; set; } = new();

      /// <summary>
      /// The search query this replace corresponds to: content only, and no
      /// deleted articles.
      /// </summary>
      public ContentSearchQuery ToSearchQuery() => new()
      {
         Text = Text,
         Mode = Mode,
         MatchCase = MatchCase,
         WholeWord = WholeWord,
         DocumentTypes = DocumentTypes,
         SearchTitles = false,
         SearchContent = true,
         SearchMetadata = false,
         IncludeDeleted = false,
      };
   }

   /// <summary>
   /// A piece of text that can be replaced in: the document body or one of
   /// its profile parts.
   /// </summary>
   public sealed class ReplaceableField
   {
      /// <summary>
      /// <c>body</c> for the document body, or <c>part:&lt;id&gt;</c> for a
      /// profile part. Stable per document.
      /// </summary>
      public string Key { get; set; } = ContentReplaceFieldKeys.Body;

      /// <summary>What the preview labels the text with - "Body", or the part's display name.</summary>
      public string Name { get; set; } = string.Empty;

      /// <summary>
      /// The stored text itself. Apply rewrites this whole string for the chosen occurrences and
      /// saves it under the field's Key.
      /// </summary>
      public string Text { get; set; } = string.Empty;

      /// <summary>What the text is written as.</summary>
      public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

      /// <summary>
      /// The profile section this part belongs to, or <c>null</c> for the body.
      /// </summary>
      public string SectionKey { get; set; }

      /// <summary>
      /// The article a part saves into. <c>null</c> for the body.
      /// </summary>
      public int? ContentArticleId { get; set; }

      /// <summary>
      /// The profile part's id. <c>null</c> for the body.
      /// </summary>
      public int? PartId { get; set; }
   }

   /// <summary>
   /// The keys a field is addressed by.
   /// </summary>
   public static class ContentReplaceFieldKeys
   {
      /// <summary>
      /// Keys are compared ordinally in the manager's replacement map and chosen-id set, so case
      /// must match exactly.
      /// </summary>
      public const string Body = "body";

      /// <summary>A part's key is built from its id, formatted with the
      /// invariant culture since it is a key, not user-visible text.</summary>
      public static string Part(int partId) => $"part:{partId.ToString(CultureInfo.InvariantCulture)}";
   }

   /// <summary>
   /// Everything one candidate needs to be previewed and, if approved, rewritten.
   /// </summary>
   public sealed class ReplaceableDocument
   {
      /// <summary>
      /// Used to reload the document on apply and, for templates, to count what includes it.
      /// </summary>
      public int ArticleId { get; set; }
      public string Title { get; set; } = string.Empty;
      public string Slug { get; set; } = string.Empty;

      /// <summary>
      /// The typed kind of the document, which eligibility is decided from.
      /// </summary>
      public ArticleDocumentType DocumentType { get; set; }

      /// <summary>
      /// When the document was last changed.
      /// </summary>
      public DateTime Changed { get; set; }

      public bool IsDeleted { get; set; }
      /// <summary>
      /// Refusal checks IsShipped before IsDeleted, and both only after the document type.
      /// </summary>
      public bool IsShipped { get; set; }

      /// <summary>
      /// All fields feed the stamp, while only fields with matches reach the preview.
      /// </summary>
      public List<ReplaceableField> Fields { get; set; } = new();

      /// <summary>
      /// Whether the document is based on a document profile.
      /// </summary>
      public bool IsProfileBased { get; set; }
   }

   /// <summary>One match, with where it is applied and how it is shown.</summary>
   public sealed class ContentReplaceOccurrence
   {
      /// <summary>Identifies the occurrence within its field.</summary>
      public string Id { get; set; } = string.Empty;

      public int SourceStart { get; set; }
      public int SourceLength { get; set; }

      /// <summary>The matched text exactly as stored.</summary>
      public string Original { get; set; } = string.Empty;

      /// <summary>
      /// What the occurrence is replaced with.
      /// </summary>
      public string Replacement { get; set; } = string.Empty;

      public string Before { get; set; } = string.Empty;
      public List<HighlightRange> BeforeHighlights { get; set; } = new();

      public string After { get; set; } = string.Empty;
      public List<HighlightRange> AfterHighlights { get; set; } = new();

      public string Anchor { get; set; }
      public int Line { get; set; }
      public string HeadingPath { get; set; }
   }

   /// <summary>
   /// A match that did not qualify for replacement.
   /// </summary>
   public sealed class ContentReplaceManualMatch
   {
      /// <summary>
      /// A manual match keeps a document in the preview and is counted, but apply reads only
      /// Occurrences, so it is never rewritten.
      /// </summary>
      public string Excerpt { get; set; } = string.Empty;
      public List<HighlightRange> Highlights { get; set; } = new();
      /// <summary>
      /// The wording that explains why the match could not be replaced.
      /// </summary>
      public string Reason { get; set; } = string.Empty;
      public int Line { get; set; }
      public string HeadingPath { get; set; }
   }

   /// <summary>One document's field and the matches found in it.</summary>
   public sealed class ContentReplaceFieldResult
   {
      /// <summary>
      /// The same key that SelectionId combines with an occurrence id, so selections stay tied to
      /// the field they came from.
      /// </summary>
      public string Key { get; set; } = string.Empty;
      public string Name { get; set; } = string.Empty;

      /// <summary>Mirrors the owning <see cref="ReplaceableField"/>; see there.</summary>
      public string SectionKey { get; set; }
      /// <summary>
      /// Copied alongside SectionKey, as described on ReplaceableField.
      /// </summary>
      public int? ContentArticleId { get; set; }

      /// <summary>
      /// How the field's text is written.
      /// </summary>
      public ArticleContentType ContentType { get; set; }

      /// <summary>
      /// Both lists are emptied when the document exceeds the per-document occurrence limit, so
      /// nothing can be selected.
      /// </summary>
      public List<ContentReplaceOccurrence> Occurrences { get; set; } = new();
      public List<ContentReplaceManualMatch> ManualMatches { get; set; } = new();
   }

   /// <summary>One article's matches. Articles with none are not returned at all.</summary>
   public sealed class ContentReplaceDocumentPreview
   {
      public int ArticleId { get; set; }
      public string Title { get; set; } = string.Empty;
      public string Slug { get; set; } = string.Empty;
      public ArticleDocumentType DocumentType { get; set; }
      public DateTime Changed { get; set; }

      /// <summary>
      /// Whether the document is based on a document profile.
      /// </summary>
      public bool IsProfileBased { get; set; }

      /// <summary>
      /// Set when <see cref="ContentReplaceManager.Refusal"/> says so or the
      /// document has too many occurrences; the result is kept rather than dropped.
      /// </summary>
      public string Refusal { get; set; }

      /// <summary>How many times this template gets included.</summary>
      public int IncludedByCount { get; set; }

      /// <summary>
      /// This stays set even after the field lists are cleared for exceeding the limit, so the
      /// preview can show how many there were.
      /// </summary>
      public int OccurrenceCount { get; set; }
      public int ManualMatchCount { get; set; }
      /// <summary>
      /// This must come back unchanged in ContentReplaceSelection.Stamp. Any mismatch refuses the
      /// apply with ChangedRefusal.
      /// </summary>
      public string Stamp { get; set; } = string.Empty;

      public List<ContentReplaceFieldResult> Fields { get; set; } = new();
   }

   /// <summary>
   /// The whole preview. OccurrenceCount sums only documents without a refusal. Truncated is set
   /// when the provider stopped early or more matching documents than MaxResults were found.
   /// </summary>
   public sealed class ContentReplacePreview
   {
      public int OccurrenceCount { get; set; }

      /// <summary>Candidates from the index that were examined.</summary>
      public int ScannedDocuments { get; set; }
      /// <summary>
      /// When this is true, Documents does not hold every match, and running the replace again may
      /// find more.
      /// </summary>
      public bool Truncated { get; set; }

      public List<ContentReplaceDocumentPreview> Documents { get; set; } = new();
   }

   /// <summary>What is sent back to apply a replace - never the text itself.</summary>
   public sealed class ContentReplaceSelection
   {
      /// <summary>
      /// Each article is applied at most once. When several selections name it, the first one sent
      /// wins.
      /// </summary>
      public int ArticleId { get; set; }

      /// <summary>The document version the preview was built from. Refused when it has moved.</summary>
      public string Stamp { get; set; } = string.Empty;

      /// <summary>
      /// The ids of the occurrences to rewrite, as the preview gave them.
      /// </summary>
      public List<string> OccurrenceIds { get; set; } = new();
   }

   /// <summary>
   /// The outcome of a replace for one document.
   /// </summary>
   public sealed class ContentReplaceDocumentResult
   {
      /// <summary>
      /// Replaced and Failed are set explicitly. Skipped is the default and is left in place by
      /// every refusal.
      /// </summary>
      public const string Replaced = "Replaced";
      public const string Skipped = "Skipped";
      public const string Failed = "Failed";

      public int ArticleId { get; set; }
      public string Title { get; set; } = string.Empty;
      public ArticleDocumentType DocumentType { get; set; }
      public string Outcome { get; set; } = Skipped;
      /// <summary>
      /// Stays 0 unless the save completed.
      /// </summary>
      public int ReplacedCount { get; set; }

      /// <summary>The refusal or failure wording, for a document that was not replaced in.</summary>
      public string Message { get; set; }
   }

   /// <summary>
   /// What an apply did, per document.
   /// </summary>
   public sealed class ContentReplaceApplyResult
   {
      /// <summary>
      /// One entry per distinct selected article, in the order the selections arrived.
      /// </summary>
      public List<ContentReplaceDocumentResult> Documents { get; set; } = new();

      /// <summary>
      /// The sum of the per-document counts. Failed and refused documents add nothing.
      /// </summary>
      public int ReplacedCount { get; set; }

      /// <summary>The correlation id the changes were saved with.</summary>
      public Guid CorrelationId { get; set; }
   }

   /// <summary>A query that asks for a kind that is not replaced in -
   /// refused before anything is scanned.</summary>
   public sealed class ContentReplaceQueryException : Exception
   {
      /// <summary>
      /// Thrown by the manager's query preparation when a listed kind is not Article, Snippet or
      /// Template, before any scan or load.
      /// </summary>
      public ContentReplaceQueryException(string message) : base(message) { }
   }
}
