// Stand-in for Azure.Provisioning (Azure.Provisioning.Primitives): constructs, resources and the Bicep writer.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using Azure.Provisioning.Expressions;

namespace Azure.Provisioning.Primitives;

public abstract class Provisionable
{
}

/// <summary>A construct with its own identifier in the Bicep module.</summary>
public abstract class NamedProvisionableConstruct(string bicepIdentifier) : Provisionable
{
    public string BicepIdentifier { get; } = Infrastructure.NormalizeBicepIdentifier(bicepIdentifier);
}

/// <summary>A nested object of a resource (a container, a probe...), written as a Bicep object.</summary>
public abstract class ProvisionableConstruct
{
}

/// <summary>Marks a property that Azure fills in: it is read through the resource, never written.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class BicepOutputAttribute : Attribute
{
}

/// <summary>The property's name in Bicep when it is not the camel-cased C# name.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class BicepNameAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

/// <summary>An Azure resource: <c>resource id 'type@version' = { ... }</c>.</summary>
public abstract class ProvisionableResource : NamedProvisionableConstruct
{
    private static readonly HashSet<string> TopLevel = ["name", "location", "identity", "scope", "kind", "sku", "tags"];

    protected ProvisionableResource(string bicepIdentifier, string resourceType, string apiVersion) : base(bicepIdentifier)
    {
        ResourceType = resourceType;
        ResourceVersion = apiVersion;
        Id = Reference("id");
    }

    internal string ResourceType { get; }
    internal string ResourceVersion { get; }

    public BicepValue<string> Name { get; set; } = new();

    [BicepOutput]
    public BicepValue<string> Id { get; }

    public List<Provisionable> DependsOn { get; } = [];

    /// <summary>A value Azure fills in, read as <c>{identifier}.{path}</c>.</summary>
    protected BicepValue<T> Reference<T>(string path) =>
        new(path.Split('.').Aggregate((BicepExpression)new IdentifierExpression(BicepIdentifier), (e, m) => new MemberExpression(e, m)));

    protected BicepValue<string> Reference(string path) => Reference<string>(path);

    internal string Write()
    {
        var top = new List<(string, string)>();
        var properties = new List<(string, string)>();
        top.AddRange(BicepWriter.Members(this, 1).Where(m => TopLevel.Contains(m.Name)));
        properties.AddRange(BicepWriter.Members(this, 2).Where(m => !TopLevel.Contains(m.Name)));

        if (properties.Count > 0)
        {
            top.Add(("properties", BicepWriter.Object(properties, 1)));
        }

        if (DependsOn.Count > 0)
        {
            top.Add(("dependsOn", "[\n" + string.Concat(DependsOn.OfType<NamedProvisionableConstruct>().Select(d => $"    {d.BicepIdentifier}\n")) + "  ]"));
        }

        return $"resource {BicepIdentifier} '{ResourceType}@{ResourceVersion}' = {BicepWriter.Object(top, 0)}\n";
    }
}

/// <summary>Writes literals, constructs and resources as Bicep text.</summary>
internal static class BicepWriter
{
    public static BicepExpression ToExpression(object? value) => value switch
    {
        null => new NullLiteralExpression(),
        BicepExpression e => e,
        BicepValue v => v.Compile(),
        ProvisioningParameter p => new IdentifierExpression(p.BicepIdentifier),
        ProvisioningVariable v => new IdentifierExpression(v.BicepIdentifier),
        bool b => new BoolLiteralExpression(b),
        int or long => new IntLiteralExpression(Convert.ToInt64(value, CultureInfo.InvariantCulture)),
        TimeSpan t => new StringLiteralExpression(XmlConvert.ToString(t)),
        _ => new StringLiteralExpression(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty),
    };

    public static IEnumerable<(string Name, string Text)> Members(object construct, int depth)
    {
        foreach (var property in construct.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .OrderBy(p => p.MetadataToken))
        {
            if (property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(BicepOutputAttribute))
                || property.Name is nameof(NamedProvisionableConstruct.BicepIdentifier) or nameof(ProvisionableResource.DependsOn))
            {
                continue;
            }

            var name = property.GetCustomAttribute<BicepNameAttribute>()?.Name
                ?? char.ToLowerInvariant(property.Name[0]) + property.Name[1..];
            if (Value(property.GetValue(construct), depth) is { } text)
            {
                yield return (name, text);
            }
        }
    }

    /// <summary>The Bicep text of a member's value, or null when it is unset or empty.</summary>
    private static string? Value(object? value, int depth)
    {
        switch (value)
        {
            case null:
                return null;
            case BicepValue v when v.IsEmpty:
                return null;
            case BicepValue v when v.Expression is null && v.Literal is ProvisionableConstruct c:
                return Value(c, depth);
            case BicepValue v:
                return v.Compile().ToString();
            case ProvisionableConstruct c:
                var members = Members(c, depth + 1).ToList();
                return members.Count == 0 ? null : Object(members, depth);
            case IDictionary dictionary:
                var entries = dictionary.Keys.Cast<string>()
                    .Select(k => (k.StartsWith('\'') ? k : BicepExpression.Quote(k), Value(dictionary[k], depth + 1) ?? "{}"))
                    .ToList();
                return entries.Count == 0 ? null : Object(entries, depth, quoted: true);
            case IEnumerable list and not string:
                var items = list.Cast<object>().Select(i => Value(i, depth + 1)).Where(t => t is not null).ToList();
                var pad = new string(' ', (depth + 1) * 2);
                return items.Count == 0 ? null : "[\n" + string.Concat(items.Select(i => $"{pad}{i}\n")) + new string(' ', depth * 2) + "]";
            default:
                return ToExpression(value).ToString();
        }
    }

    public static string Object(IEnumerable<(string Name, string Text)> members, int depth, bool quoted = false)
    {
        var pad = new string(' ', (depth + 1) * 2);
        var text = new StringBuilder("{\n");
        foreach (var (name, value) in members)
        {
            text.Append(pad).Append(name).Append(": ").Append(value).Append('\n');
        }

        return text.Append(new string(' ', depth * 2)).Append('}').ToString();
    }
}
