using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Resolves whether a caller is a BizTalk administrator.
/// </summary>
public interface IBizTalkAdministratorAuthorizationService
{
    /// <summary>
    /// Takes the caller's domain user name in the form the host supplies. It returns true only when
    /// that identity counts as a BizTalk administrator. The result is a plain bool, so "not an
    /// administrator" and "could not tell" cannot be told apart through this contract.
    /// </summary>
    Task<bool> IsAdministratorAsync(string domainUserName, CancellationToken ct = default);
}
