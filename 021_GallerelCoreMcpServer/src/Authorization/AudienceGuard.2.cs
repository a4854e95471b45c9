using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Core.McpServer.Authorization
{
    /// <summary>
    /// Checks on the audiences a JWT carries.
    /// </summary>
    public static class AudienceGuard
    {
        /// <summary>
        /// Keycloak's <c>account</c> audience.
        /// </summary>
        public const string KeycloakAccountAudience = "account";

        /// <summary>
        /// Whether the token names at least one non-blank audience.
        /// </summary>
        public static bool HasAnyAudience(IEnumerable<string> audiences) =>
            audiences.Any(a => !string.IsNullOrWhiteSpace(a));

        /// <summary>
        /// Whether the audiences include <see cref="KeycloakAccountAudience"/>, compared case-insensitively.
        /// </summary>
        public static bool ContainsKeycloakAccountAudience(IEnumerable<string> audiences) =>
            audiences.Contains(KeycloakAccountAudience, System.StringComparer.OrdinalIgnoreCase);
    }
}
