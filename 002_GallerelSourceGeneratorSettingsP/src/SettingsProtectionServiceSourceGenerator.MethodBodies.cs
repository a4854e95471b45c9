/*
 * Builds the bodies of a protect method and an unprotect method as C# source text by walking a
 * SettingsTree recursively. Each string property gets a try/catch block that adds or removes a
 * PROTECTED_ prefix around the protector's output, sets a failure flag and logs on error. Nested
 * objects reuse the same walk with a longer access path, and enumerable ones are wrapped in a
 * foreach.
 */
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerator.SettingsProtectionService.SettingsProtectionService;

#region Generator
public partial class SettingsProtectionServiceSourceGenerator
{
	/// <summary>
	/// name is the C# expression that reaches the current object in the emitted code; the emitted
	/// text uses _protector, _logger, failedToProtect and failedToUnprotect, which must exist where
	/// it is inserted.
	/// </summary>
	private static (string protect, string unprotect) CreateMethodBodies(SettingsTree settingsTree, string name,
		ref GeneratorExecutionContext context)
	{
		var classprotectBuilder = new StringBuilder();
		var classUnProtectBuilder = new StringBuilder();

		foreach (var property in settingsTree.PropertiesToProtect)
		{
			// The check compares the type's display form, so only types shown as string pass; any
			// other type gets NOD102 at its first location, if it has one, and emits no code.
			if (property.Type.ToDisplayString() != "string")
			{
				var diagnostic = Diagnostic.Create(
					SettingsProtectionServiceDiagnostics.OnlyStringsCanBeProtected, 
					property.Locations.FirstOrDefault());
				context.ReportDiagnostic(diagnostic);
				continue;
			}

			// The prefix check means a value that already carries PROTECTED_ is left alone, so
			// running protect twice does not protect the value twice.
			var protect =
				$@"try
{{
    if({name}.{property.Name} != null && !{name}.{property.Name}.StartsWith(""PROTECTED_""))
    {{
       {name}.{property.Name} = $""PROTECTED_{{_protector.Protect({name}.{property.Name})}}"";
    }}
}}
catch (Exception e)
{{
     failedToProtect = true;
    _logger.LogError(e, ""Failed to protect {name}.{property.Name}"");
}}
 ";

			// Only prefixed values are unprotected; the prefix is stripped before the protector
			// sees the value.
			var unprotect =
				$@"try
{{
    if({name}.{property.Name} != null && {name}.{property.Name}.StartsWith(""PROTECTED_""))
    {{
       {name}.{property.Name} = _protector.Unprotect({name}.{property.Name}.Substring(""PROTECTED_"".Length));
    }}
}}
catch (Exception e)
{{
    failedToUnprotect = true;
    _logger.LogError(e, ""Failed to unprotect {name}.{property.Name}, length: {{length}}."", {name}.{property.Name}?.Length);
}}
";


			classprotectBuilder.Append(protect);
			classUnProtectBuilder.Append(unprotect);
		}

		foreach (var nested in settingsTree.NestedProperties)
		{
			if (nested.ContainsProtectedProperty() && nested.PropertySymbol is not null)
			{
				// This matches by interface name, so both generic and non-generic IEnumerable
				// count.
				var isEnumerable =
					nested.PropertySymbol.Type.AllInterfaces.Any(t => t.Name == "IEnumerable");
				// This keeps the last dotted segment of the property's display string, e.g.
				// MySettings.Items gives Items and the instance name items.
				var nestedName = nested.PropertySymbol.ToDisplayString().Split('.').Last();
				var nestedInstanceName = $"{char.ToLower(nestedName[0])}{nestedName.Substring(1)}";

				if (isEnumerable)
				{
					// Each element is addressed through the loop variable, so the recursion uses
					// that variable as its root.
					var (nestedProtect, nestedUnProtect) =
						CreateMethodBodies(nested, $"{nestedInstanceName}", ref context);

					var nestedProtectString =
						$@"foreach(var {nestedInstanceName} in {name}.{nestedName})
{{
    {nestedProtect}
}}";
					var nestedUnProtectString =
						$@"foreach(var {nestedInstanceName} in {name}.{nestedName})
{{
   {nestedUnProtect}
}}";
					classprotectBuilder.Append(nestedProtectString);
					classUnProtectBuilder.Append(nestedUnProtectString);
				}
				else
				{
					// A single nested object is reached by extending the path, e.g. settings
					// becomes settings.Database.
					var (nestedProtect, nestedUnProtect) =
						CreateMethodBodies(nested, $"{name}.{nestedName}", ref context);

					classprotectBuilder.Append(nestedProtect);
					classUnProtectBuilder.Append(nestedUnProtect);
				}
			}
		}

		return (classprotectBuilder.ToString(), classUnProtectBuilder.ToString());
	}
}
#endregion
