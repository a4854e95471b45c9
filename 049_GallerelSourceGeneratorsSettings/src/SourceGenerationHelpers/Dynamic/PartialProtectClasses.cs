using System;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Gallerel.SourceGenerators.SettingsProtection.Extensions;

namespace Gallerel.SourceGenerators.SettingsProtection.SourceGenerationHelpers.Dynamic;

public static class PartialProtectClasses
{
    public static string GetFileName(SettingsTree settingsTree)
    {
        if (settingsTree.ClassSymbol is null)
            return $"SettingsServiceBase.Protect.Unknown.{Guid.NewGuid()}.g.cs";
        
        return $"SettingsServiceBase.Protect.{settingsTree.ClassSymbol.Name}.g.cs";
    }

    public static string GetProtectClassSourceCode(SourceProductionContext context, SettingsTree settingsTree)
    {
        string GenerateCode(SettingsTree t, string name)
        {
            var sb = new StringBuilder();
            
            foreach (IPropertySymbol property in t.PropertiesToProtect)
            {
                // Determine the property (currently supports string and string dictionary
                var isString = property.Type.SpecialType == SpecialType.System_String;
                var isStringDictionary = IsDictionaryStringString(property.Type);

                if (isString)
                {
                    var singlePropertyCode = $@"_logger.LogTrace(""Protecting {name}.{property.Name}"");
try
{{
    if(!{name}.{property.Name}?.StartsWith(""PROTECTED_"") ?? false)
    {{
       {name}.{property.Name} = _secretManager.EncryptAsync({name}.{property.Name}).GetAwaiter().GetResult();
       _logger.LogTrace(""Protected {name}.{property.Name}"");
    }}
    else
    {{
       _logger.LogTrace(""Skipping protection of {name}.{property.Name} as it is already protected."");
    }}
}}
catch (Exception e)
{{
    _logger.LogError(e, ""Failed to protect {name}.{property.Name}"");
}}
 ";

                    sb.Append(singlePropertyCode);
                }
                else if (isStringDictionary)
                {
                    var singlePropertyCode = $@"try
{{
    if({name}.{property.Name} is not null)
    {{
        foreach(KeyValuePair<string, string> entry in {name}.{property.Name})
        {{
            if(!{name}.{property.Name}[entry.Key].StartsWith(""PROTECTED_""))
            {{
                {name}.{property.Name}[entry.Key] = _secretManager.EncryptAsync(entry.Value).GetAwaiter().GetResult();
            }}
        }}
    }}
}}
catch (Exception e)
{{
    _logger.LogError(e, ""Failed to protect {name}.{property.Name}"");
}}";
                    sb.Append(singlePropertyCode);
                }
                else
                    context.ReportDiagnostic(
                        Diagnostic.Create(SettingsProtectionServiceDiagnostics.OnlyStringsCanBeProtected,
                            property.Locations.FirstOrDefault()));
            }

            foreach (var nestedProperty in t.NestedProperties)
            {
                if (!nestedProperty.ContainsProtectedProperty())
                    continue;

                if (nestedProperty.PropertySymbol is null)
                    continue;

                var isCollection =
                    nestedProperty.PropertySymbol.Type.AllInterfaces.Any(e => e.Name == "IEnumerable");
                var nestedLastName = nestedProperty.PropertySymbol.ToDisplayString().Split('.').Last();
                var nestedName = $"{char.ToLower(nestedLastName[0])}{nestedLastName.Substring(1)}";

                if (isCollection)
                {
                    var code = GenerateCode(nestedProperty, nestedName);

                    var singlePropertyCode = $@"if({name}.{nestedLastName} is not null)
{{
    foreach(var {nestedName} in {name}.{nestedLastName})
    {{
        {code}
    }}
}}";
                    sb.Append(singlePropertyCode);
                }
                else
                {
                    var code = GenerateCode(nestedProperty, $"{name}.{nestedLastName}");
                    var singlePropertyCode = $@"if({name}.{nestedLastName} is not null)
{{
    {code}
}}";
                    sb.Append(singlePropertyCode);
                }
            }

            return sb.ToString();
        }

        bool IsDictionaryStringString(ITypeSymbol typeSymbol)
        {
            if (typeSymbol is INamedTypeSymbol nameSymbol)
            {
                if (nameSymbol.IsGenericType)
                {
                    if (nameSymbol.ConstructedFrom.ToDisplayString() ==
                        "System.Collections.Generic.Dictionary<TKey, TValue>")
                    {
                        var typeArguments = nameSymbol.TypeArguments;
                        if (typeArguments.Length == 2 && typeArguments[0].SpecialType == SpecialType.System_String &&
                            typeArguments[1].SpecialType == SpecialType.System_String)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        if (settingsTree.ClassSymbol is null)
            return string.Empty;
       
        var settingsClassName = settingsTree.ClassSymbol.Name;
        var settingsInstanceName = settingsTree.ClassSymbol.Name.LowerFirstChar();
        var namespaceFullName = settingsTree.ClassSymbol.ContainingNamespace.ToDisplayString();
        var generatedCode = GenerateCode(settingsTree, settingsInstanceName);

        var template =
            $@"
//----------------------
// <auto-generated>
//     Generated by the Gallerel Settings Protection Source Generator.
// </auto-generated>
//----------------------


namespace Gallerel.Libraries.SettingsProtection;

using Gallerel.Libraries.SecretManagement;
using Microsoft.Extensions.Logging;
using {namespaceFullName};

public partial class SaveProtectedSettingsToFileServiceBase
{{
    public {settingsClassName} Protect({settingsClassName} {settingsInstanceName})
    {{
        {generatedCode}

        return {settingsInstanceName};
    }}
}}";

        return template;
    }
}
