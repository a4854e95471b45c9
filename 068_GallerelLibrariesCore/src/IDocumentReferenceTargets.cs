/*
 * Gives one method per reference kind. Each method classifies a token as resolved, missing,
 * deleted or of the wrong type.
 */
namespace Gallerel.Libraries.Core;

/// <summary>
/// Resolves the status of reference tokens found in a document.
/// </summary>
public interface IDocumentReferenceTargets
{
  ReferenceTargetStatus Snippet(string token);

  ReferenceTargetStatus Article(string token);

  ReferenceTargetStatus Image(string token);

  ReferenceTargetStatus File(string token);

  ReferenceTargetStatus Icon(string token);
}
