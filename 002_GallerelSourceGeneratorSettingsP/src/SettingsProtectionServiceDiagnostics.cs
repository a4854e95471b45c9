/*
 * Defines the two error diagnostics, enabled by default and in the Settings Protection category,
 * that the generator can report about settings classes.
 */
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerator.SettingsProtectionService.SettingsProtectionService;

public static class SettingsProtectionServiceDiagnostics
{
	public static readonly DiagnosticDescriptor MultipleSettingsClassesAreNotAllowed =
		new DiagnosticDescriptor("NOD101", "Multipple Settings classes are not alowed",
			"Multiple settings classes are not alowed", "Settings Protection", DiagnosticSeverity.Error, true);

	/// <summary>
	/// Reported for each property marked for protection whose type does not display as string; the
	/// generator then skips that property.
	/// </summary>
	public static readonly DiagnosticDescriptor OnlyStringsCanBeProtected =
		new DiagnosticDescriptor("NOD102", "Only strings can be protected", "Only strings can be protected",
			"Settings Protection", DiagnosticSeverity.Error, true);
}
