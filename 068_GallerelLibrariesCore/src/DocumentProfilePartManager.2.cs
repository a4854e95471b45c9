namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Manages the ordered parts of a Document Profile.
/// </summary>
public class DocumentProfilePartManager : BaseManager
{
	private readonly DAL.Config.DocumentProfileParts partContext;
	private readonly DAL.Config.Articles articleContext;
	private readonly Lazy<ArticleRevisionManager> revisionManager;

	public DocumentProfilePartManager(string databaseConnectionString, string currentUser)
		: base(databaseConnectionString, currentUser)
	{
		partContext = new DAL.Config.DocumentProfileParts(databaseConnectionString, currentUser);
		articleContext = new DAL.Config.Articles(databaseConnectionString, currentUser);
		revisionManager = new Lazy<ArticleRevisionManager>(() => new ArticleRevisionManager(databaseConnectionString, currentUser));
	}

	/// <summary>
	/// All parts of the given Document Profile in order.
	/// </summary>
	public List<DocumentProfilePart> GetByProfileId(int documentProfileId)
	{
		return partContext.SelectByProfileId(documentProfileId);
	}

	/// <summary>
	/// Saves the complete ordered part list of a Document Profile in one atomic replace.
	/// Input order is first normalized to ascending SortOrder; all validation runs over
	/// that ordered sequence, not the raw input order.
	/// </summary>
	public List<DocumentProfilePart> SaveParts(int documentProfileId, List<DocumentProfilePartSaveItem> items, Guid correlationId)
	{
		var article = articleContext.SelectById(documentProfileId);
		// A shipped profile is rejected before any input is read, so even an empty or invalid part
		// list cannot alter it.
		ShippedDocumentException.ThrowIfShipped(article, "edit");

		items ??= new List<DocumentProfilePartSaveItem>();
		// OrderBy is stable, so items sharing a SortOrder keep their input order; the stored
		// SortOrder is renumbered later, so gaps and duplicates here are harmless.
		var ordered = items.OrderBy(i => i.SortOrder).ToList();

		// Part flags are validated over this normalized ordered sequence, not the raw input order.
		ValidateParts(ordered);

		var existing = partContext.SelectByProfileId(documentProfileId);

		// The generator contract is resolved from the stored section keys and evaluated
		// against the normalized incoming ones.
		var evaluateKeys = ordered.Select(item => NormalizeSectionKey(item.SectionKey)).ToList();
		// The contract is resolved from the stored keys but checked against the incoming ones, so
		// a save that drops a key the contract needs is refused before anything is written.
		GeneratorProfileContracts.EnsureSatisfied(GetContract(
			article,
			resolveKeys: existing.Select(part => part.SectionKey),
			evaluateKeys: evaluateKeys));
		// Runs before any write, so a foreign part id can never be updated under this profile.
		ValidatePartsBelongToProfile(ordered, existing);

		// Parts from the stored list whose id is absent here are the ones deleted inside the
		// transaction.
		var incomingIds = new HashSet<int>(ordered.Where(i => i.DocumentProfilePartId.HasValue).Select(i => i.DocumentProfilePartId!.Value));

		// The default master content part: the first Content part, used only when no part
		// is flagged and the stored master is no longer in the list.
		var masterIndex = DefaultMasterContentPartIndex(ordered, existing.FirstOrDefault(part => part.IsMasterContentPart)?.DocumentProfilePartId);

		// One correlation id is shared by the revision capture, deletes, writes and master update,
		// tying them to a single save.
		var correlation = GetGuid(correlationId);

		// Revision capture, deletes, writes and the master flag commit together; an exception
		// before Complete rolls all of them back.
		using (var transaction = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
		{
			// Capture the current layout before replacing it.
			revisionManager.Value.Capture(documentProfileId, ArticleRevisionReason.PartsSaved, correlation);

			// Every part no longer in the incoming list is deleted.
			var removedPartIds = existing.Where(part => part.DocumentProfilePartId.HasValue && !incomingIds.Contains(part.DocumentProfilePartId.Value)).Select(part => part.DocumentProfilePartId.Value).ToList();
			// Deletes run before the inserts and updates, so the remaining parts are the only ones
			// renumbered below.
			foreach (var partId in removedPartIds)
			{
				partContext.Delete(partId, correlation);
			}

			int? masterContentPartId = null;
			// SortOrder is rewritten as 0, 1, 2, ... in normalized order; for example, input
			// orders 10, 5, 30 are stored as 1, 0, 2.
			int nextSortOrder = 0;

			for (int index = 0; index < ordered.Count; index++)
			{
				var item = ordered[index];

				var part = new DocumentProfilePart
				{
					DocumentProfilePartId = item.DocumentProfilePartId,
					DocumentProfileId = documentProfileId,
					Kind = item.Kind,
					Name = item.Name,
					SectionKey = NormalizeSectionKey(item.SectionKey),
					SnippetArticleId = item.Kind == DocumentProfilePartKind.Snippet ? item.SnippetArticleId : null,
					IsRequired = item.Kind == DocumentProfilePartKind.Content ? item.IsRequired : false,
					SortOrder = nextSortOrder++,
				};

				var savedPart = part.DocumentProfilePartId.HasValue ? partContext.Update(part, correlation) : partContext.Insert(part, correlation);

				// At most one item is flagged, and masterIndex is set only when none is, so at
				// most one part qualifies per save.
				if (item.IsMasterContentPart || index == masterIndex)
				{
					// Falls back to the item's own id when the write returns nothing; for a new
					// part that id is null, and no master is then set.
					masterContentPartId = savedPart?.DocumentProfilePartId ?? part.DocumentProfilePartId;
				}
			}

			if (masterContentPartId.HasValue)
			{
				partContext.SetMasterContentPart(masterContentPartId.Value, correlation);
			}

			transaction.Complete();
		}

		return partContext.SelectByProfileId(documentProfileId);
	}

	/// <summary>
	/// The section keys generated articles composed from this profile must supply.
	/// Null unless the profile is an article root.
	/// </summary>
	public GeneratorContractChecklist GetContract(int documentProfileId)
	{
		var profile = articleContext.SelectById(documentProfileId);
		// Only a root Article has a contract: a missing profile, a child article or any other
		// document type gives null.
		if (profile == null || profile.ParentId != null || profile.DocumentType != ArticleDocumentType.Article)
		{
			return null;
		}

		var keys = partContext.SelectByProfileId(documentProfileId)
			.Select(part => part.SectionKey)
			.ToList();
		// With no save pending, the stored keys serve both to resolve the contract and to evaluate
		// it.
		return GetContract(profile, keys, keys);
	}

	/// <summary>
	/// Resolves the generator contract of a profile from the resolve keys and, when there
	/// is one, evaluates it against the evaluate keys.
	/// </summary>
	private GeneratorContractChecklist GetContract(
		Article profile,
		IEnumerable<string> resolveKeys,
		IEnumerable<string> evaluateKeys)
	{
		var contract = GeneratorProfileContracts.Resolve(
			profile,
			loadParent: id => articleContext.SelectById(id),
			resolveKeys: resolveKeys?.ToList() ?? new List<string>(),
			loopMarker: out var loopMarker);

		if (contract == null)
		{
			return null;
		}

		return GeneratorProfileContracts.Evaluate(
			contract,
			loopMarker,
			evaluateKeys?.ToList() ?? new List<string>());
	}

	/// <summary>
	/// Returns the index of the ordered item that should default to the master content part,
	/// or null when no default is needed: a part is flagged via IsMasterContentPart, the
	/// stored master part is still in the list, or there is no Content part.
	/// Otherwise the first Content part is the master.
	/// </summary>
	public static int? DefaultMasterContentPartIndex(List<DocumentProfilePartSaveItem> ordered, int? existingMasterPartId)
	{
		// A null list is treated as empty and yields no default.
		ordered ??= new List<DocumentProfilePartSaveItem>();

		if (ordered.Any(item => item.IsMasterContentPart))
		{
			return null;
		}

		// The stored master is kept while its part is still in the list, so a reorder does not
		// move the master.
		if (existingMasterPartId.HasValue && ordered.Any(item => item.DocumentProfilePartId == existingMasterPartId))
		{
			return null;
		}

		var firstContentIndex = ordered.FindIndex(item => item.Kind == DocumentProfilePartKind.Content);
		return firstContentIndex >= 0 ? firstContentIndex : null;
	}

	/// <summary>
	/// Rules over the part list as saved: two content parts may not be adjacent, a snippet
	/// part references a snippet, only a content part can be the master, a generated
	/// part names a section, and no section key is used twice. Public so they can be tested deterministically.
	/// </summary>
	public static void ValidateParts(List<DocumentProfilePartSaveItem> ordered)
	{
		ordered ??= new List<DocumentProfilePartSaveItem>();

		// Order matters here: list-wide rules run first, then each part, then the key collision
		// check.
		ValidateNoAdjacentContentParts(ordered);
		ValidateSingleMasterContentPart(ordered);

		foreach (var item in ordered)
		{
			ValidatePart(item);
		}

		ValidateSectionKeys(ordered);
	}

	/// <summary>
	/// The canonical form of a section key, as given by `ArticleSlugHelper.Normalize`.
	/// Blank normalizes to no key at all.
	/// </summary>
	public static string NormalizeSectionKey(string sectionKey)
	{
		if (string.IsNullOrWhiteSpace(sectionKey))
		{
			return null;
		}

		var canonical = ArticleSlugHelper.Normalize(sectionKey);
		// A key that normalizes to blank is treated as no key, so it neither satisfies a Generated
		// part nor counts as a duplicate.
		return string.IsNullOrWhiteSpace(canonical) ? null : canonical;
	}

	/// <summary>
	/// Throws when an item names a stored part that is not a part of this profile.
	/// Items without an id are new parts and always allowed.
	/// </summary>
	public static void ValidatePartsBelongToProfile(List<DocumentProfilePartSaveItem> items, List<DocumentProfilePart> existing)
	{
		items ??= new List<DocumentProfilePartSaveItem>();

		var existingIds = new HashSet<int>((existing ?? new List<DocumentProfilePart>()).Where(part => part.DocumentProfilePartId.HasValue).Select(part => part.DocumentProfilePartId!.Value));

		var incomingId = items
			.Where(item => item.DocumentProfilePartId.HasValue && !existingIds.Contains(item.DocumentProfilePartId.Value))
			.Select(item => item.DocumentProfilePartId)
			.FirstOrDefault();

		// Only the first unknown id is reported; the save fails on it before any write.
		if (incomingId != null)
		{
			throw new ArgumentException($"Part id {incomingId} is not a part of this Document Profile.");
		}
	}

	private static void ValidateNoAdjacentContentParts(List<DocumentProfilePartSaveItem> ordered)
	{
		// Starts at 1 so each part is compared with the one before it; a list of zero or one item
		// always passes.
		for (int index = 1; index < ordered.Count; index++)
		{
			if (ordered[index].Kind == DocumentProfilePartKind.Content && ordered[index - 1].Kind == DocumentProfilePartKind.Content)
			{
				throw new ArgumentException("Two Content parts cannot be adjacent. Insert a Snippet part between them.");
			}
		}
	}

	private static void ValidateSingleMasterContentPart(List<DocumentProfilePartSaveItem> ordered)
	{
		var flagged = ordered.Where(i => i.IsMasterContentPart).ToList();

		if (flagged.Count > 1)
		{
			throw new ArgumentException("Only one Content part can be the Master Content Part.");
		}

		if (flagged.Count == 1 && flagged[0].Kind != DocumentProfilePartKind.Content)
		{
			throw new ArgumentException("Only a Content part can be the Master Content Part.");
		}
	}

	private static void ValidatePart(DocumentProfilePartSaveItem item)
	{
		if (item.Kind == DocumentProfilePartKind.Snippet && item.SnippetArticleId == null)
		{
			throw new ArgumentException("A Snippet part must reference a Snippet.");
		}

		// A generated part names the section it is filled from. The collision check
		// (`ValidateSectionKeys`) runs over the whole list, where a duplicate is only
		// visible once every key is in one set.
		if (item.Kind == DocumentProfilePartKind.Generated && NormalizeSectionKey(item.SectionKey) == null)
		{
			throw new ArgumentException($"The Generated part '{item.Name}' needs a Section Key: the name the generator fills it by.");
		}
	}

	private static void ValidateSectionKeys(List<DocumentProfilePartSaveItem> ordered)
	{
		// Keys are compared ignoring case after normalization, so two keys differing only in case
		// count as one.
		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var key in ordered.Select(item => NormalizeSectionKey(item.SectionKey)).Where(key => key != null))
		{
			if (!seen.Add(key))
			{
				throw new ArgumentException($"The Section Key '{key}' is used by two parts; a key names one part per profile.");
			}
		}
	}

}
