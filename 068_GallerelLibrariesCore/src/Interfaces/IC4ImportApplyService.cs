/*
 * Applies a C4 import request, optionally with a map from string icon keys to component type ids.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IC4ImportApplyService
{
    Task<C4ImportApplyResult> ApplyAsync(C4ImportApplyRequest request, Guid correlationId, IReadOnlyDictionary<string, int>? iconComponentTypeMap = null);
}
