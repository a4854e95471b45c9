/*
 * Declares NOD101, a default-enabled error the protect generator reports on a protected property
 * whose type is neither string nor Dictionary<string, string>.
 */
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerators.SettingsProtection;

public static class SettingsProtectionServiceDiagnostics
{
    public static readonly DiagnosticDescriptor OnlyStringsCanBeProtected =
        new("NOD101", "Only properties of type string or Dictionary<string, string> can be protected",
            "Only properties of type string or Dictionary<string, string> can be protected", "Settings Protection",
            DiagnosticSeverity.Error, true);
}
