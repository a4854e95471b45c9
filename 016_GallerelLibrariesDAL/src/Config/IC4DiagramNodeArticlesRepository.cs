using System.Collections.Generic;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;


namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Defines repository operations for C4 diagram node article associations.
    /// </summary>
    public interface IC4DiagramNodeArticlesRepository
    {
        /// <summary>
        /// Gets all articled linked to a specific C4 diagram node.
        /// </summary>
        /// <param name="c4DiagramNodeId">The database ID of the C4 diagram node.</param>
        /// <returns>A list of linked article models.</returns>
        Task<List<C4NodeArticleLinkModel>> SelectByC4DiagramNodeIdAsync(int c4DiagramNodeId);

        /// <summary>
        /// Inserts a new link between a diagram node and an article.
        /// </summary>
        /// <param name="c4DiagramNodeId">The database ID of the C4 diagram node.</param>
        /// <param name="articleId">The database ID of the article.</param>
        /// <param name="correlationId">Audit correlation ID.</param>
        /// <returns>The inserted row ID.</returns>
        Task<int> InsertAsync(int c4DiagramNodeId, int articleId, System.Guid correlationId);

        /// <summary>
        /// Deletes an existing node-article link by its primary key.
        /// </summary>
        /// <param name="c4DiagramNodeArticleId">The database ID of the link row.</param>
        /// <param name="correlationId">Audit correlation ID.</param>
        Task DeleteAsync(int c4DiagramNodeArticleId, System.Guid correlationId);

        /// <summary>
        /// Gets articles that have matching tags with the provided tag IDs, excluding already linked articles.
        /// </summary>
        /// <param name="tagIds">The tag IDs to match.</param>
        /// <param name="c4DiagramNodeId">The node ID to exclude already linked articles.</param>
        /// <param name="limit">Maximum rows to return.</param>
        /// <returns>List of matching candidate articles.</returns>
        Task<List<C4NodeArticleCandidateModel>> SelectCandidatesByTagsAsync(IEnumerable<int> tagIds, int c4DiagramNodeId, int limit);

        /// <summary>
        /// Gets most recently updated articles, excluding already linked articles.
        /// </summary>
        /// <param name="c4DiagramNodeId">The node ID to exclude already linked articles.</param>
        /// <param name="limit">Maximum rows to return.</param>
        /// <returns>List of recent candidate articles.</returns>
        Task<List<C4NodeArticleCandidateModel>> SelectRecentCandidatesAsync(int c4DiagramNodeId, int limit);

        /// <summary>
        /// Gets all diagrams that an article is linked to.
        /// </summary>
        /// <param name="articleId">The article ID to look up.</param>
        /// <returns>List of tuples containing diagram ID and diagram name.</returns>
        Task<List<(int C4DiagramId, string Name)>> SelectDiagramsByArticleIdAsync(int articleId);

        /// <summary>
        /// Gets all articles that are directly linked to a diagram.
        /// </summary>
        /// <param name="diagramId">The diagram ID to look up.</param>
        /// <returns>List of tuples containing article ID and article name.</returns>
        Task<List<(int ArticleId, string Title)>> SelectArticlesByDiagramIdAsync(int diagramId);

    }
}
