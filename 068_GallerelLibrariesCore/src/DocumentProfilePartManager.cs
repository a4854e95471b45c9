/*
 * Validates and saves the ordered part list of a document profile, and reports the generator
 * contract for it. SaveParts runs a fixed sequence. It rejects shipped profiles, sorts the
 * incoming items, runs the static validators and checks the contract. It then checks that every
 * part belongs to the profile. Only after all that does it open one transaction that deletes
 * dropped parts, updates or inserts the rest, sets the master part and captures a revision. The
 * static validators and DefaultMasterContentPartIndex need no database, so they can run alone on a
 * list.
 */

using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Manager for the parts of a Document Profile — the ordered sequence the generator renders a
/// Document with (Content / Snippet / Generated). A profile's whole part list is saved as one
/// graph: added, edited, reordered and removed parts are all matched, by their id, to the rows
/// of the profile.
/// </summary>
public class DocumentProfilePartManager : BaseManager
{
	private readonly DocumentProfileParts partContext;
	/// <summary>
	/// Loads the profile article for the shipped check and the revision snapshot, and serves as the
	/// ancestor lookup that contract resolution walks.
	/// </summary>
	private readonly Articles articleContext;

	/// <summary>
	/// The revision history of the owning Document Profile — a parts save is itself a recorded
	/// change, like any other edit. Lazy: built on first use.
	/// </summary>
	private readonly Lazy<ArticleRevisionManager> revisionManager;

	/// <summary>
	/// Create a new instance of DocumentProfilePartManager, and connect to the database.
	/// </summary>
	/// <param name="databaseConnectionString">Connect to the database "Default" by using the connectionstring.</param>
	/// <param name="currentUser">Current username.</param>
	public DocumentProfilePartManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
	{
		this.partContext = new DocumentProfileParts(databaseConnectionString, currentUser);
		this.articleContext = new Articles(databaseConnectionString, currentUser);
		// GetByProfileId and GetContract never touch the revision manager, so it is only built
		// once a save reaches its transaction.
		this.revisionManager = new Lazy<ArticleRevisionManager>(() =>
			new ArticleRevisionManager(databaseConnectionString, currentUser));
	}

	/// <summary>
	/// Get the parts of a Document Profile, in document order.
	/// </summary>
	/// <param name="documentProfileId">The Document Profile's article id.</param>
	/// <returns>The profile's parts, ordered (empty if it has none).</returns>
	public List<DocumentProfilePart> GetByProfileId(int documentProfileId)
	{
		return this.partContext.SelectByProfileId(documentProfileId);
	}

	/// <summary>
	/// Save a Document Profile's part list — added, changed, reordered and removed parts alike.
	/// Matched to its existing parts by id; parts of the profile that are not part of the list are
	/// deleted. Order, kinds and names are validated before anything is written: no two adjacent
	/// Content parts, at most one Master Content Part, a Snippet part must reference a Snippet, a
	/// part belongs to the profile. The save, and the profile's revision capture, run in one
	/// transaction — a save that throws leaves no half-written list.
	/// </summary>
	/// <param name="documentProfileId">The Document Profile's article id.</param>
	/// <param name="items">The profile's parts, in document order.</param>
	/// <param name="correlationId">The caller's correlation id, for log correlation.</param>
	/// <returns>The saved list (the profile's parts, in document order).</returns>
	public List<DocumentProfilePart> SaveParts(int documentProfileId, List<DocumentProfilePartSaveItem> items, Guid correlationId)
	{
		// Shipped Document guard — checked before any work.
		var profile = this.articleContext.SelectById(documentProfileId);
		ShippedDocumentException.ThrowIfShipped(profile, "edit");

		// A null list is treated as empty, and an empty list that passes validation and the
		// contract deletes every existing part of the profile.
		items ??= new List<DocumentProfilePartSaveItem>();

		// OrderBy is stable, so items with equal SortOrder keep their incoming order. The incoming
		// values only decide the order: they are rewritten as 0, 1, 2… in the save loop, so 10, 5,
		// 20 saves as 0, 1, 2 in the order 5, 10, 20.
		var ordered = items.OrderBy(i => i.SortOrder).ToList();

		// Runs on the sorted list so the adjacency rule sees the parts in document order.
		ValidateParts(ordered);

		// Save only when the resulting part list satisfies the profile's generator contract.
		var existing = this.partContext.SelectByProfileId(documentProfileId);
		// The contract is resolved from the keys the profile has now but evaluated against the
		// normalized keys of the incoming list, so the proposed list must satisfy it before
		// anything is written.
		GeneratorProfileContracts.EnsureSatisfied(GetContract(profile,
			existing.Select(part => part.SectionKey), ordered.Select(item => NormalizeSectionKey(item.SectionKey))));

		// Runs before the transaction opens, so every Update in the loop targets a row this
		// profile already owns.
		ValidatePartsBelongToProfile(ordered, existing);

		// Existing parts whose ids are not in the incoming list are deleted.
		var incomingIds = new HashSet<int>(ordered.Where(i => i.DocumentProfilePartId.HasValue).Select(i => i.DocumentProfilePartId.Value));

		// Computed from the part list as it was before the save. For example, if no item is
		// flagged, the current master id 7 is not in the list and the first Content part is at
		// index 2, then index 2 becomes master.
		var defaultMasterContentPartIndex = DefaultMasterContentPartIndex(ordered, existing.FirstOrDefault(part => part.IsMasterContentPart)?.DocumentProfilePartId);
		var correlation = GetGuid(correlationId);

		// With Required, the scope joins an ambient transaction if the caller already has one.
		using (var transactionScope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
		{
			// Snapshot the profile before the parts change it.
			var profileBefore = this.revisionManager.Value.Snapshot(this.articleContext.SelectById(documentProfileId));

			// Only existing parts that have an id and are missing from the incoming list are
			// deleted. Incoming items without an id are new parts and are inserted below.
			foreach (var partId in existing.Where(part => part.DocumentProfilePartId.HasValue && !incomingIds.Contains(part.DocumentProfilePartId.Value)).Select(part => part.DocumentProfilePartId.Value))
			{
				this.partContext.Delete(partId, correlation);
			}

			// Holds the id to flag as master, which is applied once after every part is written.
			int? savedMasterContentPartId = null;
			var index = 0;

			for (var itemIndex = 0; itemIndex < ordered.Count; itemIndex++)
			{
				var item = ordered[itemIndex];

				// The Snippet reference is kept only for Snippet parts and IsRequired only for
				// Content parts, so stale values from a kind change are not stored. The master
				// flag is not set here but through SetMasterContentPart.
				var part = new DocumentProfilePart
				{
					DocumentProfilePartId = item.DocumentProfilePartId,
					DocumentProfileId = documentProfileId,
					Kind = item.Kind,
					Name = item.Name,
					SectionKey = NormalizeSectionKey(item.SectionKey),
					SnippetArticleId = item.Kind == DocumentProfilePartKind.Snippet ? item.SnippetArticleId : null,
					IsRequired = item.Kind == DocumentProfilePartKind.Content && item.IsRequired,
					SortOrder = index++
				};

				// An item with an id updates its row, and one without is inserted; the inserted
				// row's id comes back on the result.
				var saved = part.DocumentProfilePartId.HasValue
					? this.partContext.Update(part, correlation)
					: this.partContext.Insert(part, correlation);

				if (item.IsMasterContentPart || itemIndex == defaultMasterContentPartIndex)
				{
					// Falls back to the item's own id when the write returns nothing. A new part
					// with no returned row therefore leaves the id null, and no master is set.
					savedMasterContentPartId = saved?.DocumentProfilePartId ?? part.DocumentProfilePartId;
				}
			}

			if (savedMasterContentPartId.HasValue)
			{
				this.partContext.SetMasterContentPart(savedMasterContentPartId.Value, correlation);
			}

			// A parts save is a change to the profile: capture the revision if anything changed.
			this.revisionManager.Value.CaptureIfChanged(profileBefore, ArticleRevisionReason.Edited, correlation);

			// Without Complete, disposing the scope rolls back the deletes, writes, master flag
			// and revision together.
			transactionScope.Complete();
		}

		// Re-read after commit so the caller gets stored ids and the rewritten sort orders.
		return this.partContext.SelectByProfileId(documentProfileId);
	}

	/// <summary>
	/// Get a Document Profile's Contract checklist — what a Document it generates must name and
	/// what must be in it — resolved from the profile's lineage and evaluated against the
	/// profile's part section keys. <c>null</c> when the profile does not exist, is not a
	/// top-level Document Profile, or none of its lineage carries a Contract.
	/// </summary>
	/// <param name="documentProfileId">The Document Profile's article id.</param>
	/// <returns>The checklist, or <c>null</c>.</returns>
	public GeneratorContractChecklist GetContract(int documentProfileId)
	{
		var profile = this.articleContext.SelectById(documentProfileId);

		// Only a top-level Document Profile article has a contract here: child articles and other
		// document types return null.
		if (profile is null || profile.ParentId.HasValue || profile.DocumentType != ArticleDocumentType.DocumentProfile)
		{
			return null;
		}

		var partKeys = this.partContext.SelectByProfileId(documentProfileId).Select(part => part.SectionKey).ToList();

		// Resolves and evaluates against the same stored keys, unlike SaveParts, which evaluates
		// the proposed keys.
		return GetContract(profile, partKeys, partKeys);
	}

	/// <summary>
	/// The Contract checklist for a Document Profile: the Contract resolved from the profile's
	/// lineage, evaluated against the given keys. <c>null</c> when no Contract resolves.
	/// </summary>
	private GeneratorContractChecklist GetContract(Article profile, IEnumerable<string> resolveKeys, IEnumerable<string> evaluateKeys)
	{
		// Ancestors are fetched through the article lookup, and a null key sequence becomes an
		// empty list. The out ancestor id feeds straight into Evaluate.
		var contract = GeneratorProfileContracts.Resolve(profile, id => this.articleContext.SelectById(id), resolveKeys?.ToList() ?? new List<string>(), out var lineAncestorId);

		return contract is null ? null : GeneratorProfileContracts.Evaluate(contract, lineAncestorId, evaluateKeys?.ToList() ?? new List<string>());
	}

	/// <summary>
	/// The ordered-list index that should save as the Master Content Part when the list carries
	/// no flag: the first Content part. <c>null</c> when a part already flags itself master (the
	/// list-carried flag is the intent), when the list has no Content part, or when the profile's
	/// existing master part is in the list — re-saving the same list must not silently move the
	/// flag to a different part.
	/// </summary>
	/// <param name="ordered">The parts to save, in document order.</param>
	/// <param name="existingMasterPartId">The profile's current Master Content Part id, if any.</param>
	/// <returns>The ordered-list index to flag master, or <c>null</c>.</returns>
	public static int? DefaultMasterContentPartIndex(List<DocumentProfilePartSaveItem> ordered, int? existingMasterPartId)
	{
		ordered ??= new List<DocumentProfilePartSaveItem>();

		// An explicit flag in the list always wins, so no default is chosen.
		if (ordered.Any(item => item.IsMasterContentPart))
		{
			return null;
		}

		// Re-saving a list that still holds the current master keeps the flag where it is.
		if (existingMasterPartId.HasValue && ordered.Any(item => item.DocumentProfilePartId == existingMasterPartId))
		{
			return null;
		}

		var firstContent = ordered.FindIndex(item => item.Kind == DocumentProfilePartKind.Content);
		// FindIndex gives -1 when there is no Content part, which maps to null.
		return firstContent >= 0 ? firstContent : null;
	}

	/// <summary>
	/// Validate a profile's parts in array order: no two adjacent Content parts (a Snippet part
	/// sits between Content parts), at most one Master Content Part (and it must be a Content
	/// part), a Snippet part references a Snippet, and no two parts share a section key (the
	/// generator needs one part per key). Throws ArgumentException on violation.
	/// </summary>
	public static void ValidateParts(List<DocumentProfilePartSaveItem> ordered)
	{
		// The checks run in this order, so the first rule broken is the error thrown.
		ordered ??= new List<DocumentProfilePartSaveItem>();

		ValidateNoAdjacentContentParts(ordered);

		ValidateSingleMasterContentPart(ordered);

		foreach (var item in ordered)
		{
			ValidatePart(item);
		}

		ValidateSectionKeys(ordered);
	}

	/// <summary>
	/// Normalize a part's section key with the article slug normalizer. Null when there is no key.
	/// </summary>
	public static string NormalizeSectionKey(string sectionKey)
	{
		if (string.IsNullOrWhiteSpace(sectionKey))
		{
			return null;
		}

		var normalized = ArticleSlugHelper.Normalize(sectionKey);

		// The slug normalizer can reduce a key to blank, and that is stored as no key.
		return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
	}

	/// <summary>
	/// The parts being saved must belong to the profile — an id that is not one of its parts is
	/// the client's contract breaking. ArgumentException (a 400) when a part does not belong.
	/// </summary>
	/// <param name="items">The parts being saved.</param>
	/// <param name="existing">The profile's current parts.</param>
	public static void ValidatePartsBelongToProfile(List<DocumentProfilePartSaveItem> items, List<DocumentProfilePart> existing)
	{
		items ??= new List<DocumentProfilePartSaveItem>();

		// Existing parts without an id cannot match anything and are left out.
		var existingIds = new HashSet<int>((existing ?? new List<DocumentProfilePart>()).Where(part => part.DocumentProfilePartId.HasValue).Select(part => part.DocumentProfilePartId.Value));

		// Only the first unknown id is reported.
		var unknown = items.Where(item => item.DocumentProfilePartId.HasValue && !existingIds.Contains(item.DocumentProfilePartId.Value)).Select(item => item.DocumentProfilePartId).FirstOrDefault();

		if (unknown.HasValue)
		{
			throw new ArgumentException($"Part id {unknown.Value} is not a part of this Document Profile.");
		}
	}

	/// <summary>
	/// No two adjacent Content parts; a Snippet part sits between them.
	/// </summary>
	private static void ValidateNoAdjacentContentParts(List<DocumentProfilePartSaveItem> ordered)
	{
		// Each part is compared with the one before it, so lists of zero or one part always pass.
		// Only Content–Content pairs fail: Content, Generated, Content is accepted.
		for (var index = 1; index < ordered.Count; index++)
		{
			if (ordered[index].Kind == DocumentProfilePartKind.Content && ordered[index - 1].Kind == DocumentProfilePartKind.Content)
			{
				throw new ArgumentException("Two Content parts cannot be adjacent. Insert a Snippet part between them.");
			}
		}
	}

	/// <summary>
	/// At most one master part, and the flag belongs on a Content part.
	/// </summary>
	private static void ValidateSingleMasterContentPart(List<DocumentProfilePartSaveItem> ordered)
	{
		var masterParts = ordered.Where(i => i.IsMasterContentPart).ToList();

		if (masterParts.Count > 1)
		{
			throw new ArgumentException("Only one Content part can be the Master Content Part.");
		}

		// Only reached with exactly one flagged part, so masterParts[0] exists.
		if (masterParts.Count == 1 && masterParts[0].Kind != DocumentProfilePartKind.Content)
		{
			throw new ArgumentException("Only a Content part can be the Master Content Part.");
		}
	}

	/// <summary>
	/// Single-part rules: a Snippet part must reference a Snippet. A Generated part must name
	/// its key — the name the generator fills it by; without one, save is refused.
	/// </summary>
	private static void ValidatePart(DocumentProfilePartSaveItem item)
	{
		if (item.Kind == DocumentProfilePartKind.Snippet && !item.SnippetArticleId.HasValue)
		{
			throw new ArgumentException("A Snippet part must reference a Snippet.");
		}

		// The key is checked after normalization, so a key that is whitespace or normalizes to
		// blank is refused just like a missing one.
		if (item.Kind == DocumentProfilePartKind.Generated && NormalizeSectionKey(item.SectionKey) is null)
		{
			throw new ArgumentException($"The Generated part '{item.Name}' needs a Section Key: the name the generator fills it by.");
		}
	}

	/// <summary>
	/// At most one part per section key, compared case-insensitively — the Section Key is what
	/// the generator fills. ArgumentException (a 400) when a key is used twice.
	/// </summary>
	private static void ValidateSectionKeys(List<DocumentProfilePartSaveItem> ordered)
	{
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		// Parts without a key are skipped, so any number of keyless parts may coexist. Keys are
		// compared after normalization and ignoring case, so "Intro" and "intro" clash.
		foreach (var key in ordered.Select(item => NormalizeSectionKey(item.SectionKey)).Where(key => key is not null))
		{
			if (!seen.Add(key))
			{
				throw new ArgumentException($"The Section Key '{key}' is used by two parts; a key names one part per profile.");
			}
		}
	}
}
