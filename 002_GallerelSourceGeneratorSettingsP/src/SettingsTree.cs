/*
 * Models a settings class as a tree: its type, the property holding it (null at the root), its
 * protected properties, and child trees.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerator.SettingsProtectionService.SettingsProtectionService;

public class SettingsTree
{
	public INamedTypeSymbol ClassSymbol { get; internal set; }
	public IPropertySymbol? PropertySymbol { get; internal set; }

	public List<IPropertySymbol> PropertiesToProtect { get; internal set; } = new List<IPropertySymbol>();
	public List<SettingsTree> NestedProperties { get; internal set; } = new List<SettingsTree>();
}
