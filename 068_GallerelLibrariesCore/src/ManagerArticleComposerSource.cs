/*
 * Supplies articles and their document profile composites to the article composer by wrapping
 * ArticleManager and DocumentProfileCompositeManager. Articles that the configured link visibility
 * marks as hidden are withheld. Both methods run synchronously and return already completed tasks.
 */
using System;
using System.Threading.Tasks;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Concrete implementation of <see cref="IArticleComposerSource"/> that wraps the existing Core
/// managers (<see cref="ArticleManager"/>, <see cref="DocumentProfileCompositeManager"/>).
/// </summary>
public sealed class ManagerArticleComposerSource : IArticleComposerSource
{
	private readonly ArticleManager articleManager;
	private readonly DocumentProfileCompositeManager compositeManager;
	private readonly ArticleLinkVisibility linkVisibility;

	/// <summary>
	/// Creates a new source backed by the supplied managers.
	/// </summary>
	/// <param name="articleManager">Resolves snippets and slugs.</param>
	/// <param name="compositeManager">Composes a snippet plus FormFields and Terms.</param>
	/// <param name="linkVisibility">Link visibility used to hide articles; unrestricted when null.</param>
	public ManagerArticleComposerSource(ArticleManager articleManager, DocumentProfileCompositeManager compositeManager, ArticleLinkVisibility linkVisibility = null)
	{
		this.articleManager = articleManager ?? throw new ArgumentNullException(nameof(articleManager));
		this.compositeManager = compositeManager ?? throw new ArgumentNullException(nameof(compositeManager));
		// Null visibility falls back to ArticleLinkVisibility.Unrestricted, so the hide check
		// always has a value.
		this.linkVisibility = linkVisibility ?? ArticleLinkVisibility.Unrestricted;
	}

	/// <inheritdoc />
	public Task<Article> GetSnippetBySlugAsync(string slug)
	{
		var article = this.articleManager.GetBySlug(slug);

		// The visibility check runs only when an article was found and has an ArticleId; a hidden
		// article is returned as null, the same as a missing slug.
		if (article?.ArticleId is int articleId && this.articleManager.IsHiddenByLinks(articleId, this.linkVisibility))
		{
			article = null;
		}

		return Task.FromResult(article);
	}

	/// <inheritdoc />
	public Task<DocumentProfileComposite> ComposeProfileAsync(Article root)
	{
		// Without a DocumentProfileId no composite is built and null is returned; a null root
		// throws here.
		var composite = root.DocumentProfileId.HasValue
			? this.compositeManager.Compose(root)
			: null;

		return Task.FromResult(composite);
	}
}
