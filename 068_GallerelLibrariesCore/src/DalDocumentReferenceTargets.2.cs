/*
 * Decides, for each kind of document reference token, whether its target exists in the Config
 * database by turning the token into an id or name lookup. Article and snippet tokens go through
 * FindArticle, and image and file tokens through Asset. Both hand the found row, or null, with an
 * expected type to ReferenceTargetClassifier, while icon tokens are decided here. The three DAL
 * objects are built once from the same connection string and user and serve every later call.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// On-demand <see cref="IDocumentReferenceTargets"/> backed by the
    /// Config DAL per-asset read paths (including the single <c>icon</c> asset lookup).
    /// Synchronous DAL calls use <c>GetAwaiter().GetResult()</c>.
    /// </summary>
    public sealed class DalDocumentReferenceTargets : IDocumentReferenceTargets
    {
        private readonly Articles articles;
        private readonly SharedAssetRepository sharedAssets;
        private readonly IconAssets iconAssets;

        public DalDocumentReferenceTargets(string databaseConnectionString, string currentUser)
        {
            this.articles = new Articles(databaseConnectionString, currentUser);
            this.sharedAssets = new SharedAssetRepository(databaseConnectionString, currentUser);
            this.iconAssets = new IconAssets(databaseConnectionString, currentUser);
        }

        public ReferenceTargetStatus Snippet(string token)
        {
            var article = this.FindArticle(token);
            // Snippets pass ArticleDocumentType.Snippet as the expected type, whereas Article
            // passes null, so only this path gives the classifier a document type to compare.
            return ReferenceTargetClassifier.Classify(article, ArticleDocumentType.Snippet);
        }

        public ReferenceTargetStatus Article(string token)
        {
            var article = this.FindArticle(token);
            return ReferenceTargetClassifier.Classify(article, null);
        }

        public ReferenceTargetStatus Image(string token)
        {
            return this.Asset(token, AssetKind.Image);
        }

        public ReferenceTargetStatus File(string token)
        {
            return this.Asset(token, AssetKind.File);
        }

        public ReferenceTargetStatus Icon(string token)
        {
            // Icons resolve by numeric id only: "12" reads icon 12, while any non-numeric token is
            // reported Missing without a database call.
            if (!int.TryParse(token, out var iconId))
            {
                return ReferenceTargetStatus.Missing;
            }

            var icon = this.iconAssets.SelectByIdAsync(iconId).GetAwaiter().GetResult();
            return icon == null ? ReferenceTargetStatus.Missing : ReferenceTargetStatus.Resolved;
        }

        private Article? FindArticle(string token)
        {
            // A numeric token such as "42" is read by id; anything else, such as "setup-guide", is
            // looked up as a slug.
            return int.TryParse(token, out var articleId)
                ? this.articles.SelectById(articleId)
                : this.articles.SelectBySlug(token);
        }

        private ReferenceTargetStatus Asset(string token, AssetKind expected)
        {
            SharedAsset? asset;
            if (int.TryParse(token, out var assetId))
            {
                asset = this.sharedAssets.GetById(assetId).GetAwaiter().GetResult();
            }
            else
            {
                // Only entries returned by this GetAll call are checked, and one counts only when
                // its Name equals the token ignoring case; with no such entry asset stays null.
                var results = this.sharedAssets.GetAll(token, null, 1, 50, true).GetAwaiter().GetResult();
                asset = results.Item1.FirstOrDefault(a => string.Equals(a.Name, token, StringComparison.OrdinalIgnoreCase));
            }

            return ReferenceTargetClassifier.Classify(asset, expected);
        }
    }
}
