using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application
{
    /// <summary>
    /// Default <see cref="IDocumentationContextSource"/> wired directly onto the existing
    /// managers/repositories in <c>Gallerel.Libraries.Core</c>/DAL, using their DI-injected methods.
    /// </summary>
    public sealed class ManagerDocumentationContextSource(
        ResourceManager resources,
        MonitorViewManager monitorViews,
        ArticleManager articles,
        IC4DiagramService diagrams,
        IC4DiagramNodeArticlesRepository nodeArticles,
        DocumentProfilePartManager parts,
        ArticleRecommendationManager recommendations) : IDocumentationContextSource
    {
        #region Automation

        /// <inheritdoc />
        public Resource GetResource(int resourceId) => resources.GetById(resourceId);

        /// <inheritdoc />
        public List<MonitorView> GetMonitorViewsByResource(int resourceId) => monitorViews.GetMonitorViewsByResource(resourceId);

        /// <inheritdoc />
        public List<Article> GetArticlesByResource(int resourceId) => articles.GetAllActiveRelatedByResourceId(resourceId);

        /// <inheritdoc />
        public Task<C4DiagramModel> GetDiagramAsync(int diagramId) => diagrams.GetByIdAsync(diagramId);

        /// <inheritdoc />
        public Task<List<C4NodeArticleLinkModel>> GetNodeArticlesAsync(int nodeId) => nodeArticles.SelectByC4DiagramNodeIdAsync(nodeId);

        #endregion

        #region Copilot

        /// <inheritdoc />
        public Article GetById(int articleId) => articles.GetById(articleId);

        /// <inheritdoc />
        public Article GetBySlug(string slug) => articles.GetBySlug(slug);

        /// <inheritdoc />
        public List<ArticleRelation> GetRelations(int articleId) => articles.GetRelations(articleId);

        /// <inheritdoc />
        public List<Article> GetLiveArticles()
            => articles.GetAll(numberOfItems: -1, page: -1, filter: "", orderBy: "", customMetaDataFilters: null, documentType: ArticleDocumentType.Manual)
                       .Where(a => a.ParentId is null && !a.IsDeleted)
                       .ToList();

        /// <inheritdoc />
        public List<DocumentProfilePart> GetParts(int profileId) => parts.GetByProfileId(profileId);

        /// <inheritdoc />
        public List<ArticleRecommendation> Recommend(ArticleDocumentType documentType, RecommendationContextFeatures features, int? take)
            => recommendations.Recommend(documentType, features, take);

        #endregion
    }
}
