/*
 * Async source that looks up an Article by slug and composes a DocumentProfileComposite from a
 * root Article.
 */
using Gallerel.Libraries.Model.Config;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IArticleComposerSource
{
    Task<Article> GetSnippetBySlugAsync(string slug);
    Task<DocumentProfileComposite> ComposeProfileAsync(Article root);
}
