/*
 * Builds the documentation health report by running up to five independent finding sources and
 * merging them into one filtered, sorted list. GetFindings is the only method that reads the
 * database. It loads stale findings using a threshold from GetStaleDays, documents joined from
 * their sections, orphan links, generated parts and BizTalk articles. It passes each loaded set to
 * a static scan or projection that needs no database. Broken references are resolved through the
 * injected targets, wrapped in a cache that lives for one scan. No method writes anything.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// The documentation health read model. One read composing the stale, orphan-link,
/// drifted-generated and sensitive-at-source queries with the broken-reference scan,
/// filtered by finding rule and document type. Read-only: the report never writes.
/// Reference targets are resolved through <see cref="IDocumentReferenceTargets"/>;
/// the default implementation reads the DB, and tests inject a stub.
/// </summary>
public class DocumentationHealthManager : Interfaces.BaseManager
{
	/// <summary>Default stale threshold when the ArticleStaleDays param is missing or invalid.</summary>
	public const int DefaultStaleDays = 180;

	private readonly Articles articleContext;
	private readonly RepositoryEntitiesInArticles linkContext;
	private readonly SystemParameterManager systemParams;
	/// <summary>
	/// The reference resolver used by the broken-reference scan; the two-argument constructor
	/// supplies the database-backed DalDocumentReferenceTargets.
	/// </summary>
	private readonly IDocumentReferenceTargets targets;

	public DocumentationHealthManager(string databaseConnectionString, string currentUser)
		: this(databaseConnectionString, currentUser, new DalDocumentReferenceTargets(databaseConnectionString, currentUser))
	{
	}

	public DocumentationHealthManager(string databaseConnectionString, string currentUser, IDocumentReferenceTargets targets)
		: base(databaseConnectionString, currentUser)
	{
		this.articleContext = new Articles(databaseConnectionString, currentUser);
		this.linkContext = new RepositoryEntitiesInArticles(databaseConnectionString, currentUser);
		this.systemParams = new SystemParameterManager(databaseConnectionString, currentUser);
		// Rejecting null here means GetFindings can always hand a non-null resolver to
		// ScanBrokenReferences, which would otherwise throw on every Broken run.
		this.targets = targets ?? throw new ArgumentNullException(nameof(targets));
	}

	/// <summary>
	/// The findings, optionally narrowed to one rule and/or document type, ordered by rule and
	/// then by title. The broken-reference scan joins each document's sections into one
	/// content before scanning it.
	/// </summary>
	public List<DocumentationHealthFinding> GetFindings(
		DocumentationHealthRule? rule = null,
		ArticleDocumentType? documentType = null)
	{
		var findings = new List<DocumentationHealthFinding>();

		// These two rules are independent of the stale query, so an explicit filter
		// for either of them does not run it.
		if (rule is not (DocumentationHealthRule.Broken or DocumentationHealthRule.OrphanLink))
			findings.AddRange(this.articleContext.SelectDocumentationHealth(this.GetStaleDays()));

		if (rule is null or DocumentationHealthRule.Broken)
		{
			// Each row is one section of a document, so rows are grouped by ArticleId to rebuild
			// whole documents; for example, rows (7, "A") and (7, "B") become one article 7 with
			// content "A\n\nB".
			var documents = this.articleContext.SelectReferenceContent()
				.GroupBy(article => article.ArticleId)
				.Select(group =>
				{
					// The first row's title, slug, type and dates stand for the document, and that
					// same row object has its Content overwritten with the joined text.
					var article = group.First();
					// Each section counts as content, so the scan reads all parts of the document.
					article.Content = string.Join(
						"\n\n",
						group.Select(section => section.Content));
					return article;
				});
			// The query is deferred, so grouping and joining happen only as ScanBrokenReferences
			// enumerates the documents.
			findings.AddRange(ScanBrokenReferences(documents, this.targets));
		}

		if (rule is null or DocumentationHealthRule.OrphanLink)
			findings.AddRange(ToOrphanLinkFindings(this.linkContext.SelectOrphans()));

		// Drift is read off the committed generated parts, independent of the
		// broken-reference scan, so an explicit filter for this rule does not load the articles.
		if (rule is null or DocumentationHealthRule.DriftedGenerated)
			findings.AddRange(ScanDriftedGeneratedParts(this.articleContext.SelectGeneratedParts()));

		// Whole-document rule on the committed biztalk:* articles, so a class-1 value can be
		// fixed at source.
		if (rule is null or DocumentationHealthRule.SensitiveAtSource)
			findings.AddRange(ScanSensitiveDataAtSource(this.articleContext.SelectByGenerationKeyPrefix("BizTalk", "gen:biztalk:")));

		// Sources are gated by rule only, so this filter also drops anything a source returned
		// under a different rule; the document type is applied only here, after every source ran.
		// Ordering uses the numeric value of Rule, then the title compared without regard to case.
		return findings
			.Where(finding =>
				(rule is null || finding.Rule == rule.Value) &&
				(documentType is null || finding.DocumentType == documentType.Value))
			.OrderBy(finding => finding.Rule)
			.ThenBy(finding => finding.Title, StringComparer.OrdinalIgnoreCase)
			.ToList();
	}

	/// <summary>
	/// Orphan entity links as health findings, a pure projection so the mapping is testable
	/// without a database. An auto link, made by a generator run, is not removed by the next
	/// run, so the detail names the origin so an operator knows who clears the link.
	/// </summary>
	public static IEnumerable<DocumentationHealthFinding> ToOrphanLinkFindings(IEnumerable<RepositoryEntityInArticle> orphans)
		=> orphans.Select(link => new DocumentationHealthFinding
			{
				Rule = DocumentationHealthRule.OrphanLink,
				ArticleId = link.ArticleId,
				Title = link.ArticleTitle,
				Slug = link.ArticleSlug,
				DocumentType = link.DocumentType ?? default,
				Detail = link.LinkOrigin == C4LinkOriginType.Auto
					? $"Linked {link.EntityType} {link.EntityId} no longer exists (auto link made by a generator run; the next run does not remove it)"
					: $"Linked {link.EntityType} {link.EntityId} no longer exists",
				Changed = link.Created,
				Created = link.Created,
				LinkId = link.RepositoryEntityInArticleId,
				LinkEntityType = link.EntityType,
				LinkEntityId = link.EntityId,
			});

	/// <summary>
	/// Every reference in the given documents that does not resolve to a usable target,
	/// a health finding per reference. A pure function of its inputs resolved through
	/// <see cref="IDocumentReferenceTargets"/>, so the rule is testable without a database.
	/// </summary>
	public static List<DocumentationHealthFinding> ScanBrokenReferences(
		IEnumerable<Article> documents,
		IDocumentReferenceTargets targets)
	{
		// A null resolver throws, while a null document list is treated as empty.
		ArgumentNullException.ThrowIfNull(targets);

		// A new cache is built on every call, so repeated tokens cost one lookup per scan and a
		// target changed afterwards is seen on the next call.
		var memoized = new MemoizedDocumentReferenceTargets(targets);
		var findings = new List<DocumentationHealthFinding>();

		foreach (var document in documents ?? [])
		{
			// Documents without an id or with empty content yield no findings; the id check also
			// makes the later cast to int safe.
			if (document?.ArticleId is null || string.IsNullOrEmpty(document.Content))
				continue;

			foreach (var reference in ArticleReferenceTokens.ExtractReferences(document.Content))
			{
				// Every status other than Resolved becomes a finding, including a reference of an
				// unrecognised kind, which Resolve reports as Missing.
				var status = Resolve(reference, memoized);

				if (status == ReferenceTargetStatus.Resolved)
					continue;

				// For an Image reference "logo.png" that is Deleted, Detail reads "Broken image
				// reference 'logo.png' (target is deleted)", with the unused-definition suffix
				// added when the reference is Unused.
				findings.Add(new DocumentationHealthFinding
				{
					Rule = DocumentationHealthRule.Broken,
					ArticleId = (int)document.ArticleId,
					Title = document.Title,
					Slug = document.Slug,
					DocumentType = document.DocumentType,
					Detail = $"Broken {reference.Kind.ToString().ToLowerInvariant()} reference '{reference.Token}' ({Describe(status)})" +
						(reference.Unused ? " in an unused link definition, not shown to readers" : string.Empty),
					Changed = document.Changed,
					Created = document.Created,
				});
			}
		}

		return findings;
	}

	/// <summary>
	/// The generated parts whose physical content no longer matches the hash the marker
	/// recorded, a health finding per section. A pure projection over
	/// <see cref="GeneratedPartMarker"/>, testable without a database.
	/// </summary>
	public static List<DocumentationHealthFinding> ScanDriftedGeneratedParts(IEnumerable<GeneratedPartContent> parts)
	{
		var findings = new List<DocumentationHealthFinding>();

		foreach (var part in parts ?? [])
		{
			// GeneratedPartMarker.HasDrifted alone decides whether a part is reported; null parts
			// are skipped.
			if (part is null || !GeneratedPartMarker.HasDrifted(part.Content))
				continue;

			findings.Add(new DocumentationHealthFinding
			{
				Rule = DocumentationHealthRule.DriftedGenerated,
				ArticleId = part.ArticleId,
				Title = part.Title,
				Slug = part.Slug,
				DocumentType = part.DocumentType,
				Detail = $"Generated section '{part.PartTitle}' ({part.SectionKey}) was changed outside the generator; the next {part.GenerationSource} run writes it again",
				Changed = part.Changed,
				Created = part.Created,
			});
		}

		return findings;
	}

	/// <summary>
	/// Every masked BizTalk document still carrying unmasked class-1 (secret-like) material in
	/// its committed GenerationDefinition marker, a health finding per document. Only a
	/// top-level document counts, so a regional part that shares its parent's findings does
	/// not double-point the same fix.
	/// </summary>
	public static List<DocumentationHealthFinding> ScanSensitiveDataAtSource(IEnumerable<Article> documents)
	{
		var findings = new List<DocumentationHealthFinding>();

		foreach (var document in documents ?? [])
		{
			// Deleted documents, documents without an id and child documents (those with a
			// ParentId) are skipped.
			if (document?.ArticleId is null || document.IsDeleted || document.ParentId is not null)
				continue;

			// The findings are read from the committed GenerationDefinition text; an empty result
			// means the document is not reported.
			var atSource = Core.BizTalk.Articles.BizTalkSensitiveFindingAtSource.Read(document.GenerationDefinition);

			if (atSource.Count == 0)
				continue;

			// All values in one document collapse into a single finding, joined with "; ". A
			// NotShown value of null or false is reported as "masked in the document".
			var detail = string.Join("; ", atSource.Select(finding =>
				$"{finding.ArtifactKind} '{finding.ArtifactName}' {finding.Location}: {finding.Detail} ({(finding.NotShown == true ? "not shown in the document" : "masked in the document")})"));

			findings.Add(new DocumentationHealthFinding
			{
				Rule = DocumentationHealthRule.SensitiveAtSource,
				ArticleId = (int)document.ArticleId,
				Title = document.Title,
				Slug = document.Slug,
				DocumentType = document.DocumentType,
				Detail = $"{atSource.Count} secret-like value(s) in BizTalk to fix at source: {detail}",
				Changed = document.Changed,
				Created = document.Created,
			});
		}

		return findings;
	}

	/// <summary>
	/// Resolve one reference through the port, by token kind.
	/// </summary>
	private static ReferenceTargetStatus Resolve(ArticleReference reference, IDocumentReferenceTargets targets)
		=> reference.Kind switch
		{
			ArticleReferenceKind.Snippet => targets.Snippet(reference.Token),
			ArticleReferenceKind.Article => targets.Article(reference.Token),
			ArticleReferenceKind.Image => targets.Image(reference.Token),
			ArticleReferenceKind.File => targets.File(reference.Token),
			ArticleReferenceKind.Icon => targets.Icon(reference.Token),
			_ => ReferenceTargetStatus.Missing,
		};

	/// <summary>
	/// Called only for non-Resolved statuses, so the "ok" arm covers Resolved and any status not
	/// listed.
	/// </summary>
	private static string Describe(ReferenceTargetStatus status)
		=> status switch
		{
			ReferenceTargetStatus.Missing => "not found",
			ReferenceTargetStatus.Deleted => "target is deleted",
			ReferenceTargetStatus.WrongType => "wrong item type",
			_ => "ok",
		};

	/// <summary>
	/// The stale threshold in days from the ArticleStaleDays instance parameter, falling back
	/// to <see cref="DefaultStaleDays"/> when the param is missing or not a positive number.
	/// </summary>
	private int GetStaleDays()
	{
		// Any failure while reading the parameter falls back to the default, so a broken parameter
		// never stops the report. For example, "90" gives 90, while "0", "-5", "abc" or a missing
		// value give 180.
		try
		{
			var parameter = this.systemParams.GetByKey(SystemParameterKeys.ArticleStaleDays);
			return int.TryParse(parameter?.Value, out var days) && days > 0 ? days : DefaultStaleDays;
		}
		catch (Exception)
		{
			return DefaultStaleDays;
		}
	}

	/// <summary>
	/// Memoizes resolutions by token within one scan: documents share a handful of
	/// snippets/icons/assets, and resolution is a DB round-trip for the real adapter.
	/// </summary>
	private sealed class MemoizedDocumentReferenceTargets : IDocumentReferenceTargets
	{
		private readonly IDocumentReferenceTargets inner;
		/// <summary>
		/// The key is the kind name plus the token, compared without regard to case. So Image
		/// "Logo" and Image "logo" share one lookup, but Image "logo" and File "logo" do not.
		/// </summary>
		private readonly Dictionary<string, ReferenceTargetStatus> cache = new(StringComparer.OrdinalIgnoreCase);

		public MemoizedDocumentReferenceTargets(IDocumentReferenceTargets inner)
		{
			this.inner = inner;
		}

		public ReferenceTargetStatus Snippet(string token) => this.Get(ArticleReferenceKind.Snippet, token, this.inner.Snippet);
		public ReferenceTargetStatus Article(string token) => this.Get(ArticleReferenceKind.Article, token, this.inner.Article);
		public ReferenceTargetStatus Image(string token) => this.Get(ArticleReferenceKind.Image, token, this.inner.Image);
		public ReferenceTargetStatus File(string token) => this.Get(ArticleReferenceKind.File, token, this.inner.File);
		public ReferenceTargetStatus Icon(string token) => this.Get(ArticleReferenceKind.Icon, token, this.inner.Icon);

		private ReferenceTargetStatus Get(ArticleReferenceKind kind, string token, Func<string, ReferenceTargetStatus> lookup)
		{
			// A lookup that throws stores nothing, so the exception reaches the caller and the
			// token is tried again on the next call.
			var key = kind + ":" + token;

			if (!this.cache.TryGetValue(key, out var status))
			{
				status = lookup(token);
				this.cache[key] = status;
			}

			return status;
		}
	}
}
