/*
 * Declares the single query that lists, per C4 repository use, the rights the current actor lacks.
 */
using Gallerel.Libraries.Model.Config.Permissions;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Answers "which of this use's rights does the current actor not hold".
/// </summary>
public interface IC4RepositoryAccess
{
    IReadOnlyList<C4MissingRight> GetMissing(C4RepositoryUse use);
}
