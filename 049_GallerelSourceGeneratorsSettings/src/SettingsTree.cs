/*
 * One node of a settings hierarchy: its class and property, the properties to encrypt, child nodes
 * for nested settings, and gathered diagnostics.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerators.SettingsProtection;

public class SettingsTree
{
    public string SectionName { get; internal set; }

    public int Order { get; internal set; }

    public bool RootObject { get; set; }

    public INamedTypeSymbol ClassSymbol { get; internal set; }

    public IPropertySymbol PropertySymbol { get; internal set; }
    public List<IPropertySymbol> RootProperties { get; set; } = new List<IPropertySymbol>();

    public List<IPropertySymbol> PropertiesToProtect { get; internal set; } = new List<IPropertySymbol>();

    /// <summary>
    /// Both extension methods recurse into these, so protected properties at any depth count.
    /// </summary>
    public List<SettingsTree> NestedProperties { get; internal set; } = new List<SettingsTree>();

    public List<Diagnostic> Diagnostics { get; set; } = new List<Diagnostic>();
}
