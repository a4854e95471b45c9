/*
 * Categories of issues met while composing an article, numbered from zero.
 */
namespace Gallerel.Libraries.Core;

/// <summary>Why a macro token came out unresolved.</summary>
public enum ArticleCompositionIssueKind
{
  Snippet = 0,
  ContextMacro = 1,
  TemplateVariable = 2,
  UrlBase = 3,
  UnsupportedSyntax,

  InvalidReference,

  DeletedSnippet,

  Cycle,

  DepthLimitExceeded,

  SnippetMacroNotAllowed,
  MissingConfiguration,
  MissingContext,
  Link,
  Entity,
  Macro = ContextMacro,
  Artifact = UrlBase,
}
