/*
 * Composed is zero, so an unset mode reads as Composed.
 */
namespace Gallerel.Libraries.Core;

public enum ArticleCompositionMode
{
  Composed = 0,
  Raw = 1
}
