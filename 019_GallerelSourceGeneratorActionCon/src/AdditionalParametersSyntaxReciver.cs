/*
 * Collects, while Roslyn walks the syntax trees, every class declaration marked with
 * AdditionalParametersAttribute, and records the category and action encoded in its template-name
 * argument together with the class name and namespace. Each match is appended to
 * AdditionalParameterClasses, which ActionControllerSourceGenerator.Execute reads after the walk.
 * There the class becomes an extra parameter of the matching category and action methods, named by
 * its lowercased type name, and its namespace becomes a using directive.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.SourceGenerator.ActionControllerBase.ActionController;

public class AdditionalParametersSyntaxReciver : ISyntaxContextReceiver
{
    public void OnVisitSyntaxNode(GeneratorSyntaxContext context)
    {

        if (context.Node is ClassDeclarationSyntax classDeclarationSyntax)
        {
            // Classes with no attribute lists are skipped before the semantic model is consulted.
            if (classDeclarationSyntax.AttributeLists.Count > 0)
            {
                if (context.SemanticModel.GetDeclaredSymbol(classDeclarationSyntax) is INamedTypeSymbol classSymbol)
                {
                    if (classSymbol.GetAttributes().Any(a => a.AttributeClass?.ToDisplayString() == "Gallerel.Agent.Core.AdditionalParametersAttribute"))
                    {
                        // Only the marker attribute written on this declaration is read; other
                        // partial parts are visited on their own.
                        var atr = classDeclarationSyntax.AttributeLists.SelectMany(l => l.Attributes)
                            .FirstOrDefault(a => context.SemanticModel.GetSymbolInfo(a).Symbol?.ContainingType?.ToDisplayString() == "Gallerel.Agent.Core.AdditionalParametersAttribute");
                        if (atr != null)
                        {
                            var argument = atr.ArgumentList?.Arguments.FirstOrDefault();
                            if (argument == null)
                            {
                                return;
                            }
                            // The argument's source text is used with its quotes stripped, so
                            // "Disk_Clean_Up" gives category Disk and action Clean, and any later
                            // segments are ignored.
                            var q = argument.NormalizeWhitespace().ToFullString().Trim('\"').Split('_');
                            var category = q.First();
                            // A template name without an underscore has no action and the
                            // class is skipped.
                            var action = q.Skip(1).FirstOrDefault();
                            if (action == null)
                            {
                                return;
                            }

                            var className = classSymbol.Name;
                            var namespaceName = classSymbol.ContainingNamespace.ToDisplayString();

                            // Duplicate entries are kept, but the generator uses only the first
                            // one that matches a category and action.
                            AdditionalParameterClasses.Add(new AdditionalParameterInfo()
                            {
                                Action = action,
                                Category = category,
                                TypeName = className,
                                NamespaceForType = namespaceName
                            });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Describes one attributed class, keyed by the category and action split from its template
    /// name.
    /// </summary>
    public class AdditionalParameterInfo
    {
        public string Action { get; set; }
        public string Category { get; set; }
        public string TypeName { get; set; }
        public string NamespaceForType { get; set; }
    }

    public List<AdditionalParameterInfo> AdditionalParameterClasses { get; set; } = new List<AdditionalParameterInfo>();
}
