// Stands in for Microsoft.Web.Administration's configuration types (Configuration, sections, elements, attributes).
using System.Collections;

namespace Microsoft.Web.Administration;

public sealed class Configuration
{
	public ConfigurationSection GetSection(string sectionPath) => throw ServerManager.NotSupported();

	public ConfigurationSection GetSection(string sectionPath, string locationPath) => throw ServerManager.NotSupported();
}

public class ConfigurationElement
{
	public ConfigurationAttributeCollection Attributes { get; } = new();

	/// <summary>
	/// Reading or writing an attribute by name always throws here, whereas the real element gets or
	/// sets that attribute's value.
	/// </summary>
	public object this[string attributeName]
	{
		get => throw ServerManager.NotSupported();
		set => throw ServerManager.NotSupported();
	}

	public ConfigurationMethodCollection Methods => throw ServerManager.NotSupported();

	public ConfigurationElement GetChildElement(string elementName) => throw ServerManager.NotSupported();
}

public sealed class ConfigurationMethodCollection
{
	public ConfigurationMethod this[string name] => throw ServerManager.NotSupported();
}

public sealed class ConfigurationMethod
{
	public ConfigurationMethodInstance CreateInstance() => throw ServerManager.NotSupported();
}

public sealed class ConfigurationMethodInstance
{
	public void Execute() => throw ServerManager.NotSupported();
}

public sealed class ConfigurationSection : ConfigurationElement
{
	public ConfigurationElementCollection GetCollection() => throw ServerManager.NotSupported();
}

/// <summary>
/// Count, Remove and enumeration throw here, so a foreach over any collection fails at once instead
/// of yielding its elements.
/// </summary>
public abstract class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T>
{
	public int Count => throw ServerManager.NotSupported();

	public void Remove(T element) => throw ServerManager.NotSupported();

	public IEnumerator<T> GetEnumerator() => throw ServerManager.NotSupported();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
{
}

public sealed class ConfigurationAttribute
{
	public string Name { get; set; } = "";
	public object Value { get; set; } = "";
}

public sealed class ConfigurationAttributeCollection : IEnumerable<ConfigurationAttribute>
{
	public IEnumerator<ConfigurationAttribute> GetEnumerator() => throw ServerManager.NotSupported();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
