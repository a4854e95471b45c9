/*
 * Rebuilds the snippet list of a top-level article from the snippet tokens in its own content and
 * in each of its child content parts, and reads its stored relations.
 */
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///   Maintains the snippet relations of articles and their child content parts.
/// </summary>
public class ArticleRelationsManager(string databaseConnectionString, string currentUser)
  : BaseManager(databaseConnectionString, currentUser)
{
  private readonly Articles articleContext = new(databaseConnectionString, currentUser);

  public void RefreshSnippetInclusions(int articleId, Guid correlationId)
  {
    var article = articleContext.SelectById(articleId);
    // Missing articles and child parts, which have a ParentId, are skipped.
    if (article?.ArticleId == null || article.ParentId != null)
      return;
    IEnumerable<string> tokens = ArticleSnippetTokens.ExtractTokens(article.Content);
    foreach (var part in articleContext.SelectContentPartsByParent(articleId))
      tokens = tokens.Concat(ArticleSnippetTokens.ExtractTokens(part.Content));
    // Tokens from all parts are passed together, duplicates included, in one replace call.
    articleContext.ReplaceSnippetsInArticle(articleId, tokens.ToList(), GetGuid(correlationId));
  }

  public List<ArticleRelation> GetRelations(int articleId)
  {
    return articleContext.SelectRelations(articleId);
  }
}
