using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// AccessControl (P-NAV, §4.4.10): the link-side navigation authority a resolver consults with the
/// instance-wide policy the caller computed via <c>IInformationLayerAccess.GetNavigationAccessPolicyAsync</c>.
/// </summary>
public interface IC4NavigationSource
{
    /// <summary>
    /// Resolves the navigation set for one instance: the full-fidelity loader (incl. ADR 080 inferred
    /// resource interactions) and the AccessControl filter, centralized so every navigation caller
    /// (traversal, upload, link candidates) resolves the instance through the same source.
    /// </summary>
    Task<List<C4DiagramLinkModel>> ResolveNavigationAsync(int c4DiagramId, C4NavigationAccess access);
}
