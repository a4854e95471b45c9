/*
 * Categories of issues met while composing an article, numbered from zero.
 */
namespace Gallerel.Libraries.Core;

public enum ArticleCompositionIssueKind
{
  Snippet = 0,
  ContextMacro = 1,
  TemplateVariable = 2,
  UrlBase = 3
}
