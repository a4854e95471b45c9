/*
 * Four issue kinds with explicit integer values from 0 to 3.
 */
namespace Gallerel.Libraries.Core;

public enum ArticleCompositionIssueKind
{
    Snippet = 0,
    ContextMacro = 1,
    TemplateVariable = 2,
    UrlBase = 3
}
