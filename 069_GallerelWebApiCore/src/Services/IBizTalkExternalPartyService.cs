/*
 * Defines the lookup of BizTalk external parties for one log agent value, limited to the named
 * applications and cancellable.
 */
namespace Gallerel.WebAPICore.Services;

using Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>
/// Resolves BizTalk messaging external parties for the C4 wizard.
/// </summary>
public interface IBizTalkExternalPartyService
{
    Task<List<BizTalkExternalPartyDto>> GetExternalPartiesAsync(
        long logAgentValueId,
        IReadOnlyCollection<string> applicationNames,
        CancellationToken ct = default);
}
