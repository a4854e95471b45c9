/*
 * Maintains article relation data through the Articles data context and decides whether a
 * requested article can be read from a set of starting articles. RefreshSnippetInclusions gathers
 * snippet tokens from a top-level article and its content parts and hands the combined list to the
 * data context in one call. IsReachableForReading is a pure search that pulls outgoing relations
 * through a function supplied by the caller, so it needs no database access.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class ArticleRelationsManager : BaseManager
{
	private readonly Articles articleContext;

	/// <summary>
	/// Initializes a new instance of the ArticleRelationsManager.
	/// </summary>
	/// <param name="databaseConnectionString">The database connection string.</param>
	/// <param name="currentUser">The current user.</param>
	public ArticleRelationsManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser)
	{
		articleContext = new Articles(databaseConnectionString, currentUser);
	}

	/// <summary>
	/// Refreshes database-backed snippet inclusions for an article and its directly linked local content parts.
	/// </summary>
	/// <param name="articleId">The article id.</param>
	/// <param name="correlationId">The correlation identifier.</param>
	public void RefreshSnippetInclusions(int articleId, Guid correlationId)
	{
		var article = articleContext.SelectById(articleId);
		// Missing articles and articles that have a parent are skipped, so only top-level articles
		// have their inclusions refreshed.
		if (article?.ArticleId is null || article.ParentId is not null)
		{
			return;
		}

		IEnumerable<string> tokens = ArticleSnippetTokens.ExtractTokens(article.Content);
		foreach (var contentPart in articleContext.SelectContentPartsByParent(articleId))
		{
			// Tokens are concatenated without de-duplication, so a snippet used in both the
			// article and one of its parts appears twice in the list.
			tokens = tokens.Concat(ArticleSnippetTokens.ExtractTokens(contentPart.Content));
		}

		articleContext.ReplaceSnippetsInArticle(articleId, tokens.ToList(), BaseManager.GetGuid(correlationId));
	}

	public List<ArticleRelation> GetRelations(int articleId)
	{
		return articleContext.SelectRelations(articleId);
	}

	/// <summary>
	/// Determines whether a target article is reachable from starting articles through visible reading relations.
	/// </summary>
	/// <param name="start">Reading starting articles.</param>
	/// <param name="target">Requested article.</param>
	/// <param name="relations">Returns normal outgoing relations for a visible article.</param>
	/// <param name="maxLevels">Maximum number of reference levels, including excerpts.</param>
	/// <returns>True when the target exists within the configured reference level range.</returns>
	public static bool IsReachableForReading(
		IReadOnlyCollection<int> start,
		int target,
		Func<int, IEnumerable<ArticleRelation>> relations,
		int maxLevels = 5)
	{
		ArgumentNullException.ThrowIfNull(start);
		ArgumentNullException.ThrowIfNull(relations);

		// Returns -1 for relations that must not be followed: those that are null, incoming,
		// deleted or of another kind.
		static int ReadingLevelCost(ArticleRelation relation)
		{
			if (relation is null ||
				relation.Direction != ArticleRelationDirection.Outgoing ||
				relation.IsDeleted)
			{
				return -1;
			}

			return relation.Kind switch
			{
				ArticleRelationKind.Normal or ArticleRelationKind.Excerpt => 1,
				ArticleRelationKind.ExcerptAll => 0,
				_ => -1
			};
		}

		// ExcerptAll keeps its source article at reference level zero and includes same-level articles.
		// Normal relations add one reference level and remain capped by maxLevels.
		if (start.Contains(target))
		{
			return true;
		}

		// Holds the lowest known level for each article; queue entries whose level is above it are
		// stale and are skipped.
		var costs = new Dictionary<int, int>();
		// Zero-cost steps are pushed to the front and unit-cost steps to the back, so entries
		// leave in nondecreasing level order. With maxLevels 1, A to B by ExcerptAll costs 0, then
		// B to C by Normal reaches C at level 1 and succeeds, while a further Normal step would
		// reach level 2 and be dropped.
		var queue = new LinkedList<(int ArticleId, int Cost)>();
		foreach (var articleId in start)
		{
			if (costs.TryAdd(articleId, 0))
			{
				queue.AddLast((articleId, 0));
			}
		}

		while (queue.Count > 0)
		{
			var (current, currentCost) = queue.First!.Value;
			queue.RemoveFirst();
			if (currentCost > costs[current])
			{
				continue;
			}

			foreach (var relation in relations(current) ?? [])
			{
				var cost = ReadingLevelCost(relation);
				var nextCost = currentCost + cost;
				if (cost < 0 || nextCost > maxLevels)
				{
					continue;
				}
				// The target is accepted as soon as any allowed relation reaches it within the
				// limit, without waiting for a lower level.
				if (relation.ArticleId == target)
				{
					return true;
				}
				if (!costs.TryGetValue(relation.ArticleId, out var existingCost) || existingCost > nextCost)
				{
					costs[relation.ArticleId] = nextCost;
					if (cost == 0)
					{
						queue.AddFirst((relation.ArticleId, nextCost));
					}
					else
					{
						queue.AddLast((relation.ArticleId, nextCost));
					}
				}
			}
		}

		return false;
	}
}
