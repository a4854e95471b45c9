/*
 * Previews and applies a find-and-replace over the body and part text of documents. A preview asks
 * the search provider for candidates, drops the hidden ones, confirms a real match in the
 * replaceable text, loads each document from the store and builds a per-field preview carrying a
 * stamp and any refusal. Apply keeps one selection per article, and for each one reloads the
 * document, checks the refusal and the stamp again, evaluates the query again on the stored text
 * and saves only the chosen occurrences, each document in its own transaction. Both paths go
 * through Prepare first, which validates the document types and fills them in, and both use
 * Refusal to decide eligibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.ContentSearch
{
    /// <summary>
    /// Previews and applies a content replace. Nothing is written unless the
    /// user explicitly applies a chosen set of occurrences, and the checks sit
    /// here so that every caller goes through them.
    /// </summary>
    public class ContentReplaceManager : Interfaces.BaseManager
    {
        /// <summary>A document with more occurrences than this is refused.</summary>
        public const int MaxOccurrencesPerDocument = 1000;

        /// <summary>The refusal wordings.</summary>
        public const string ShippedRefusal = "Shipped by Gallerel; it cannot be edited.";
        public const string DeletedRefusal = "Deleted; restore it first.";
        public const string ChangedRefusal = "Changed since the preview; preview again.";
        public const string NotFoundRefusal = "Not found.";
        public const string KindRefusal = "Only Articles, Snippets and Templates are replaced in.";
        public const string NothingChosenRefusal = "None of the chosen occurrences is in the document any more.";

        /// <summary>
        /// This is static readonly, not const, because interpolating an int is not a constant
        /// expression. With the limit of 1000 it reads "More than 1000 matches; narrow the search."
        /// </summary>
        public static readonly string TooManyRefusal =
            $"More than {MaxOccurrencesPerDocument} matches; narrow the search.";

        /// <summary>The three kinds a replace may touch, in preview order.</summary>
        public static readonly IReadOnlyList<ArticleDocumentType> ReplaceableTypes = new[]
        {
            ArticleDocumentType.Article,
            ArticleDocumentType.Snippet,
            ArticleDocumentType.Template,
        };

        /// <summary>
        /// Production builds both of these in the first constructor. The test constructor takes
        /// them as arguments.
        /// </summary>
        private readonly IContentSearchProvider _provider;
        private readonly IContentReplaceStore _store;
        /// <summary>
        /// Held as a delegate so each preview reads the limits when it runs, not once at
        /// construction.
        /// </summary>
        private readonly Func<ContentSearchLimits> _limits;

        public ContentReplaceManager(string connectionString, string domainUser)
            : base(connectionString, domainUser)
        {
            _provider = new ArticleContentSearchProvider(
                new Articles(connectionString, domainUser), null);
            _store = new ArticleContentReplaceStore(connectionString, domainUser);

            var systemParameters = new SystemParameterManager(connectionString, domainUser);
            // The lambda captures systemParameters, so every PreviewAsync call rereads the limits
            // through ContentSearchManager.ReadLimits.
            _limits = () => ContentSearchManager.ReadLimits(systemParameters);
        }

        /// <summary>For tests.</summary>
        public ContentReplaceManager(
            string connectionString,
            string domainUser,
            IContentSearchProvider provider,
            IContentReplaceStore store,
            ContentSearchLimits limits)
            : base(connectionString, domainUser)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            _store = store ?? throw new ArgumentNullException(nameof(store));
            ArgumentNullException.ThrowIfNull(limits);
            // The fixed limits object is captured, so tests always see the same values.
            _limits = () => limits;
        }

        #region Preview

        /// <summary>Find the matches. Nothing is written.</summary>
        public Task<ContentReplacePreview> PreviewAsync(
            ContentReplaceQuery query,
            CancellationToken ct = default)
            => PreviewAsync(query, null, ct);

        /// <summary>
        /// <paramref name="hiddenArticles"/> takes the ids a preview shows and
        /// returns the ones the caller may not see, so those are filtered out
        /// and not counted.
        /// </summary>
        public async Task<ContentReplacePreview> PreviewAsync(
            ContentReplaceQuery query,
            Func<IEnumerable<int>, ISet<int>> hiddenArticles,
            CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(query);
            // Prepare may rewrite query.DocumentTypes, so this line has to run before the scope
            // copies them. Afterwards the list is never empty and holds only replaceable kinds. An
            // unreplaceable kind throws ContentReplaceQueryException before any scan.
            var parsed = Prepare(query);
            var limits = _limits();

            // Confined to the replaceable types and to content only.
            var scope = new ContentSearchScope
            {
                DocumentTypes = query.DocumentTypes,
                Words = parsed.PrefilterWords,
                SearchTitles = false,
                SearchContent = true,
                SearchMetadata = false,
                IncludeDeleted = false,
                MaxDocuments = limits.MaxScannedDocuments,
            };

            // MaxScannedDocuments caps how many candidates come back. The provider's own
            // truncation flag is carried into the preview.
            var found = await _provider.GetCandidatesAsync(scope, ct).ConfigureAwait(false);

            var preview = new ContentReplacePreview { Truncated = found.Truncated };

            // Hidden articles are removed before the loop, so they are neither counted in
            // ScannedDocuments nor shown.
            foreach (var candidate in ContentSearchManager.WithoutHidden(found.Documents, hiddenArticles))
            {
                ct.ThrowIfCancellationRequested();

                // Counted before the match test, so ScannedDocuments includes candidates that turn
                // out not to match.
                preview.ScannedDocuments++;

                // A cheap test against the candidate's indexed fields, run so that non-matching
                // candidates never cost a store load.
                if (!HasContentMatch(candidate, parsed))
                {
                    continue;
                }

                // This sits after the match test, so Truncated is set only when one more matching
                // candidate exists. With MaxResults 50, the 51st candidate that passes
                // HasContentMatch sets Truncated and ends the scan. Only documents actually added
                // count toward the 50.
                if (preview.Documents.Count >= limits.MaxResults)
                {
                    preview.Truncated = true;
                    break;
                }

                // The full document is loaded so the preview is built from stored field text, not
                // from the indexed text.
                var document = _store.Load(candidate.ArticleId);
                if (document == null)
                {
                    // Deleted between the scan and the load. Nothing to show.
                    continue;
                }

                var documentPreview = BuildPreview(document, parsed, query);
                // A document that has only manual matches is still listed, even though it has
                // nothing that can be applied.
                if (documentPreview.OccurrenceCount + documentPreview.ManualMatchCount == 0)
                {
                    // The index over-matches; a document without an actual
                    // match is left out.
                    continue;
                }

                // Only templates that are not refused get their inclusions counted.
                if (document.DocumentType == ArticleDocumentType.Template && documentPreview.Refusal == null)
                {
                    // Counted only for templates that are eligible, so refused templates cost no
                    // extra query.
                    documentPreview.IncludedByCount = _store.CountIncludedBy(document.ArticleId);
                }

                preview.Documents.Add(documentPreview);
            }

            // The provider's order is replaced by title order, case-insensitive and
            // culture-independent.
            preview.Documents.Sort(
                (a, b) => string.Compare(a.Title, b.Title, StringComparison.OrdinalIgnoreCase));

            // Refused documents, including those over the per-document limit, are left out of the
            // total even though they appear in the list.
            preview.OccurrenceCount = preview.Documents
                .Where(d => d.Refusal == null)
                .Sum(d => d.OccurrenceCount);

            return preview;
        }

        /// <summary>
        /// The preview of one document: every field with a match, and a refusal
        /// when the document may not be replaced in or has too many occurrences.
        /// </summary>
        public static ContentReplaceDocumentPreview BuildPreview(
            ReplaceableDocument document,
            ParsedContentQuery parsed,
            ContentReplaceQuery query)
        {
            ArgumentNullException.ThrowIfNull(document);

            // The stamp is computed from all of the document's fields, the same way ApplyOne
            // recomputes it, so the two can be compared as plain strings.
            var preview = new ContentReplaceDocumentPreview
            {
                ArticleId = document.ArticleId,
                DocumentType = document.DocumentType,
                Title = document.Title,
                Slug = document.Slug,
                Changed = document.Changed,
                IsProfileBased = document.IsProfileBased,
                Stamp = ContentReplaceEngine.Stamp(document.Fields),
                Refusal = Refusal(document),
            };

            // Every field is evaluated on its own, and fields with neither occurrences nor manual
            // matches are left out of the preview.
            foreach (var field in document.Fields)
            {
                var fieldResult = ContentReplaceEngine.Evaluate(field, parsed, query);
                if (fieldResult.Occurrences.Count + fieldResult.ManualMatches.Count > 0)
                {
                    preview.Fields.Add(fieldResult);
                }
            }

            preview.OccurrenceCount = preview.Fields.Sum(f => f.Occurrences.Count);
            preview.ManualMatchCount = preview.Fields.Sum(f => f.ManualMatches.Count);

            // For example, 1001 occurrences across the fields exceeds 1000. The counts are kept so
            // the preview can show the number, but the lists are emptied so nothing can be
            // selected.
            if (preview.OccurrenceCount > MaxOccurrencesPerDocument)
            {
                // The ??= keeps an earlier kind, shipped or deleted refusal in place of the
                // too-many wording.
                preview.Refusal ??= TooManyRefusal;

                foreach (var fieldResult in preview.Fields)
                {
                    fieldResult.Occurrences.Clear();
                    fieldResult.ManualMatches.Clear();
                }
            }

            return preview;
        }

        #endregion

        #region Apply

        /// <summary>
        /// Write. One document at a time: a document whose guard refuses is
        /// reported, not silently dropped, and the rest still go in. Replacing is
        /// not atomic across the set - each document is saved in its own
        /// transaction by <see cref="ApplyOne"/>.
        /// </summary>
        /// <param name="hiddenArticles">Takes the selected ids and returns the
        /// ones the caller may not touch; the selection travels from the
        /// browser, so the read right is checked again here.</param>
        public ContentReplaceApplyResult Apply(
            ContentReplaceQuery query,
            IEnumerable<ContentReplaceSelection> selections,
            Guid correlationId,
            Func<IEnumerable<int>, ISet<int>> hiddenArticles = null)
        {
            ArgumentNullException.ThrowIfNull(query);
            ArgumentNullException.ThrowIfNull(selections);

            // The query is prepared and parsed again, so apply never relies on anything the
            // preview computed.
            var parsed = Prepare(query);
            // The value GetGuid returns is both reported in the result and passed to every save.
            var correlation = GetGuid(correlationId);
            var result = new ContentReplaceApplyResult { CorrelationId = correlation };

            // One selection per document; the first one sent for it wins.
            var selected = selections
                .Where(s => s != null)
                .GroupBy(s => s.ArticleId)
                .Select(g => g.First())
                .ToList();

            // The visibility callback runs once, for all selected ids together. With no callback
            // or no selections, nothing is hidden.
            var hidden = hiddenArticles != null && selected.Count > 0
                ? hiddenArticles(selected.Select(s => s.ArticleId))
                : new HashSet<int>();

            foreach (var selection in selected)
            {
                // A hidden document gets the same wording as a missing one, so the answer does not
                // tell the two apart. Its Outcome stays at the default Skipped.
                var outcome = hidden.Contains(selection.ArticleId)
                    ? new ContentReplaceDocumentResult
                    {
                        ArticleId = selection.ArticleId,
                        Message = NotFoundRefusal
                    }
                    : ApplyOne(query, parsed, selection, correlation);
                result.Documents.Add(outcome);
                // Failed and refused documents add 0, because their ReplacedCount is never set or
                // is reset to 0.
                result.ReplacedCount += outcome.ReplacedCount;
            }

            return result;
        }

        /// <summary>
        /// Reloads the document, re-checks it and re-evaluates the query against
        /// the stored text in one transaction, then replaces the occurrences
        /// whose ids were chosen. The browser supplies only which occurrences
        /// are meant, never what they become.
        /// </summary>
        private ContentReplaceDocumentResult ApplyOne(
            ContentReplaceQuery query,
            ParsedContentQuery parsed,
            ContentReplaceSelection selection,
            Guid guid)
        {
            // Outcome starts as Skipped, so every early return below reports Skipped together with
            // its message.
            var result = new ContentReplaceDocumentResult { ArticleId = selection.ArticleId };

            try
            {
                // Required joins an ambient transaction when there is one and otherwise starts a
                // new one. Every early return disposes the scope without Complete.
                using var transaction = new TransactionScope(TransactionScopeOption.Required);

                // The load happens inside the scope, so the checks and the save see the same
                // transaction.
                var document = _store.Load(selection.ArticleId);
                if (document == null)
                {
                    result.Message = NotFoundRefusal;
                    return result;
                }

                result.Title = document.Title;
                result.DocumentType = document.DocumentType;

                var refusal = Refusal(document);
                // The stamp is compared only when no other refusal applies, and the comparison is
                // ordinal. Any difference from the stamp the preview sent back refuses the
                // document as changed.
                if (refusal == null && !string.Equals(
                        ContentReplaceEngine.Stamp(document.Fields), selection.Stamp, StringComparison.Ordinal))
                {
                    refusal = ChangedRefusal;
                }

                if (refusal != null)
                {
                    result.Message = refusal;
                    return result;
                }

                // When OccurrenceIds is null it counts as an empty choice, and that ends in
                // NothingChosenRefusal.
                var chosen = new HashSet<string>(
                    selection.OccurrenceIds ?? new List<string>(), StringComparer.Ordinal);

                var replacements = new Dictionary<string, string>(StringComparer.Ordinal);
                var replaced = 0;
                var total = 0;

                foreach (var field in document.Fields)
                {
                    // The occurrences, and what they become, are recomputed from the stored text.
                    // A chosen id counts only if SelectionId combines this field's key with a
                    // current occurrence id. Ids that no longer match anything are ignored.
                    var occurrences = ContentReplaceEngine.Evaluate(field, parsed, query).Occurrences;
                    total += occurrences.Count;
                    var found = occurrences
                        .Where(o => chosen.Contains(ContentReplaceEngine.SelectionId(field.Key, o.Id)))
                        .ToList();

                    if (found.Count == 0)
                    {
                        continue;
                    }

                    // Only fields that have chosen occurrences get an entry, keyed by field key,
                    // and each entry holds the field's whole rewritten text.
                    replacements[field.Key] = ContentReplaceEngine.Apply(field.Text, found);
                    replaced += found.Count;
                }

                // The same per-document limit the preview enforces, counted over all occurrences.
                if (total > MaxOccurrencesPerDocument)
                {
                    result.Message = TooManyRefusal;
                    return result;
                }

                // For example, when every chosen id belonged to text that has since been edited
                // away, nothing is written.
                if (replaced == 0)
                {
                    result.Message = NothingChosenRefusal;
                    return result;
                }

                // Complete comes only after Save returns. If Save throws, the scope is disposed
                // uncompleted and rolls back.
                _store.Save(document, replacements, guid);
                transaction.Complete();

                result.Outcome = ContentReplaceDocumentResult.Replaced;
                result.ReplacedCount = replaced;
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // The transaction rolled back with no Complete - the document is
                // untouched.
                result.Outcome = ContentReplaceDocumentResult.Failed;
                // Counts are reset so a failure never adds to the total. OutOfMemoryException is
                // not caught and propagates.
                result.ReplacedCount = 0;
                result.Message = ex.Message;
            }

            return result;
        }

        #endregion

        #region Shared

        /// <summary>
        /// Mutates the caller's query. A null list becomes empty, and an empty list becomes
        /// Article, Snippet and Template in that order.
        /// </summary>
        private static ParsedContentQuery Prepare(ContentReplaceQuery query)
        {
            // Checked here as well as at the API, so every caller gets the
            // same refusal.
            query.DocumentTypes ??= new List<ArticleDocumentType>();
            // Validation runs before the defaulting, so it only ever rejects kinds the caller
            // named explicitly.
            if (query.DocumentTypes.Any(t => !ReplaceableTypes.Contains(t)))
            {
                throw new ContentReplaceQueryException(KindRefusal);
            }

            if (query.DocumentTypes.Count == 0)
            {
                query.DocumentTypes = ReplaceableTypes.ToList();
            }

            return ContentReplaceEngine.Parse(query);
        }

        /// <summary>
        /// Decides eligibility from the typed data the store loaded - document
        /// type, shipped and deleted - never from display wording.
        /// </summary>
        public static string Refusal(ReplaceableDocument document)
        {
            ArgumentNullException.ThrowIfNull(document);

            // The order of checks decides the wording. Kind comes first, then shipped, then
            // deleted, so a document that is both shipped and deleted gets ShippedRefusal.
            if (!ReplaceableTypes.Contains(document.DocumentType))
            {
                return KindRefusal;
            }

            if (document.IsShipped)
            {
                return ShippedRefusal;
            }

            return document.IsDeleted ? DeletedRefusal : null;
        }

        /// <summary>
        /// Does any of the document's replaceable text contain the query?
        /// Only the body and the replaceable section parts are tested, not the
        /// whole indexed content.
        /// </summary>
        private static bool HasContentMatch(SearchableDocument candidate, ParsedContentQuery parsed)
        {
            // The normalizer is passed no elements here.
            const ContentSearchElements none = ContentSearchElements.None;

            foreach (var field in candidate.Fields)
            {
                // Section parts count only when they have no part kind or are
                // Standard parts; other fields are not replaceable text.
                if (field.Kind != ContentSearchFieldKind.Body
                    && !(field.Kind == ContentSearchFieldKind.Section
                         && (field.PartKind == null || field.PartKind == DocumentProfilePartKind.Standard)))
                {
                    continue;
                }

                // Each field is normalized according to its own content type before the parsed
                // full query is run against it.
                var normalized = ContentTextNormalizer.Normalize(field.Text, field.ContentType, none, null);
                // The first match in any eligible field is enough. Later fields are not examined.
                if (parsed.FullQuery.FindAll(normalized.Text).Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
