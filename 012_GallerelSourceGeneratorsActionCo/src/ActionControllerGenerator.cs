/*
 * Registers an incremental generator that first emits fixed attribute source. It then pairs every
 * use of one attribute found in the compilation with the template .html additional files and hands
 * both to ActionsControllerGeneratedHelper, which builds a single controller source file. Each
 * attribute use becomes an AdditionalParameterInfo record carrying category, action, class name
 * and namespace. The generated text is reformatted, and then its //IFDEBUG and //ENDIF markers are
 * turned into #if DEBUG and #endif.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Gallerel.SourceGenerators.ActionControllerBase.Extensions;
using Gallerel.SourceGenerators.ActionControllerBase.SourceGenerationHelpers.Dynamic;
using Gallerel.SourceGenerators.ActionControllerBase.SourceGenerationHelpers.Static;

namespace Gallerel.SourceGenerators.ActionControllerBase;

[Generator]
public class ActionControllerGenerator : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        // This source is added before user code is analysed, so the attribute type is part of the
        // compilation when GetAllTypes looks it up by metadata name.
        context.RegisterPostInitializationOutput(ctx =>
            ctx.AddSource(AttributeSourceHelper.FileName, SourceText.From(AttributeSourceHelper.Attributes, Encoding.UTF8)));

        var parametersProvider = context.CompilationProvider.SelectMany((compilation, _)
            => GetAllTypes(compilation).ToImmutableArray()).Collect();

        // Only files whose path contains "Templates" anywhere and ends with ".html"
        // (case-sensitive) reach the helper.
        var additionalTextProvider = context.AdditionalTextsProvider
            .Where(f => f.Path.Contains("Templates") && f.Path.EndsWith(".html")).Collect();

        var provider = parametersProvider.Combine(additionalTextProvider);

        context.RegisterSourceOutput(provider, (ctx, data) =>
        {
            // The markers are replaced after formatting, so the parser in FormatSourceCode sees
            // them only as plain comments.
            var sourceCode = ActionsControllerGeneratedHelper.GetProtectClassSourceCode(ctx, data.Left, data.Right)
                .FormatSourceCode()
                .Replace("//IFDEBUG", "#if DEBUG")
                .Replace("//ENDIF", "#endif");

            ctx.AddSource(ActionsControllerGeneratedHelper.FileName, SourceText.From(sourceCode, Encoding.UTF8));
        });
    }

    /// <summary>
    /// Yields one record per matching attribute instance whose first constructor argument splits on
    /// '_' into at least two parts. For example, "Orders_Update" gives category Orders and action
    /// Update, any parts after the second are dropped, and "Orders" alone is skipped.
    /// </summary>
    private static IEnumerable<AdditionalParameterInfo> GetAllTypes(Compilation compilation)
    {
        var attributeSymbol = compilation.GetTypeByMetadataName(AttributeSourceHelper.AdditionalParametersAttributeFullyQualifiedName);

        // No record is yielded when the attribute type cannot be resolved.
        if (attributeSymbol == null)
        {
            yield break;
        }

        foreach (var tree in compilation.SyntaxTrees)
        {
            var model = compilation.GetSemanticModel(tree);
            var classSyntaxies = tree.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>();
            foreach (var classSyntax in classSyntaxies)
            {
                if (ModelExtensions.GetDeclaredSymbol(model, classSyntax) is not INamedTypeSymbol classSymbol)
                {
                    continue;
                }

                var attributes = classSymbol.GetAttributes()
                    .Where(a => SymbolEqualityComparer.Default.Equals(a.AttributeClass, attributeSymbol));

                foreach (var attribute in attributes)
                {
                    if (attribute.ConstructorArguments.Length == 0)
                    {
                        continue;
                    }

                    var actionsCategory = attribute.ConstructorArguments[0].Value as string;
                    if (string.IsNullOrEmpty(actionsCategory)) continue;

                    var actionsCategoryValues = actionsCategory.Split('_');
                    if (actionsCategoryValues.Length < 2) continue;

                    var category = actionsCategoryValues[0];
                    var action = actionsCategoryValues[1];

                    var typeName = classSymbol.Name;
                    var namespaceForType = classSymbol.ContainingNamespace.ToDisplayString();
                    yield return new AdditionalParameterInfo(action, category, typeName, namespaceForType);
                }
            }
        }
    }
}

/// <summary>
/// The helper matches these records on Action and Category. TypeName becomes an extra parameter
/// type and NamespaceForType a using directive.
/// </summary>
public class AdditionalParameterInfo
{
    public AdditionalParameterInfo(string action, string category, string typeName, string namespaceForType)
    {
        Action = action;
        Category = category;
        TypeName = typeName;
        NamespaceForType = namespaceForType;
    }
    public string Action { get; set; }
    public string Category { get; set; }
    public string TypeName { get; set; }
    public string NamespaceForType { get; set; }
}
