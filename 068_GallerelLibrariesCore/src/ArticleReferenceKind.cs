/*
 * Reference kinds, in the same order as the IDocumentReferenceTargets methods.
 */
namespace Gallerel.Libraries.Core;

public enum ArticleReferenceKind
{
  Snippet = 0,
  Article = 1,
  Image = 2,
  File = 3,
  Icon = 4
}
