/*
 * One status lookup per asset kind, each taking a token and returning a ReferenceTargetStatus.
 */
namespace Gallerel.Libraries.Core;

public interface IDocumentReferenceTargets
{
    ReferenceTargetStatus Snippet(string token);
    ReferenceTargetStatus Article(string token);
    ReferenceTargetStatus Image(string token);
    ReferenceTargetStatus File(string token);
    ReferenceTargetStatus Icon(string token);
}
