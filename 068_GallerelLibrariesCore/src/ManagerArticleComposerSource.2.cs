/*
 * Adapts the article and composite managers to IArticleComposerSource, wrapping their synchronous
 * results in completed tasks. Profile composition is skipped, returning null, when the root
 * article has no document profile id.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using System;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Production <see cref="IArticleComposerSource"/>. Wraps the existing
	/// <see cref="ArticleManager"/> and <see cref="DocumentProfileCompositeManager"/>.
	/// Sequential — one DB call at a time per composer invocation.
	/// </summary>
	public sealed class ManagerArticleComposerSource : IArticleComposerSource
	{
		private readonly ArticleManager articleManager;
		private readonly DocumentProfileCompositeManager compositeManager;

		public ManagerArticleComposerSource(
			ArticleManager articleManager,
			DocumentProfileCompositeManager compositeManager)
		{
			// A null dependency fails construction immediately instead of on first use.
			this.articleManager = articleManager ?? throw new ArgumentNullException(nameof(articleManager));
			this.compositeManager = compositeManager ?? throw new ArgumentNullException(nameof(compositeManager));
		}

		/// <summary>
		/// The lookup runs synchronously, before the returned task exists.
		/// </summary>
		public Task<Article?> GetSnippetBySlugAsync(string slug) =>
			Task.FromResult<Article?>(this.articleManager.GetBySlug(slug));

		public Task<DocumentProfileComposite?> ComposeProfileAsync(Article root) =>
			Task.FromResult<DocumentProfileComposite?>(
				root.DocumentProfileId.HasValue ? this.compositeManager.Compose(root) : null);
	}
}
