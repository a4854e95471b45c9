// Stand-in for Azure.Provisioning: the module (Infrastructure) with its parameters, variables and outputs, compiled to Bicep text.
using System.Text;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Primitives;

namespace Azure.Provisioning;

public class Infrastructure(string bicepName = "main")
{
    private readonly List<Provisionable> _constructs = [];

    public string BicepName { get; } = bicepName;

    public virtual void Add(Provisionable construct)
    {
        if (!_constructs.Contains(construct))
        {
            _constructs.Add(construct);
        }
    }

    public virtual void Remove(Provisionable construct) => _constructs.Remove(construct);

    public IEnumerable<Provisionable> GetProvisionableResources() => _constructs.ToList();

    /// <summary>Turns a name into a Bicep identifier: letters, digits and underscores, not starting with a digit.</summary>
    public static string NormalizeBicepIdentifier(string? name)
    {
        var text = new string((name ?? string.Empty).Select(c => char.IsAsciiLetterOrDigit(c) ? c : '_').ToArray());
        return text.Length == 0 || char.IsAsciiDigit(text[0]) ? "_" + text : text;
    }

    public ProvisioningPlan Build() => new(this);
}

/// <summary>A built module: <see cref="Compile"/> gives its Bicep files by name.</summary>
public sealed class ProvisioningPlan(Infrastructure infrastructure)
{
    public Infrastructure Infrastructure { get; } = infrastructure;

    public IDictionary<string, string> Compile()
    {
        var constructs = Infrastructure.GetProvisionableResources().ToList();
        var text = new StringBuilder("targetScope = 'resourceGroup'\n\n");
        foreach (var parameter in constructs.OfType<ProvisioningParameter>())
        {
            if (parameter.Description is { } description)
            {
                text.Append($"@description({new StringLiteralExpression(description)})\n");
            }

            if (parameter.IsSecure)
            {
                text.Append("@secure()\n");
            }

            text.Append($"param {parameter.BicepIdentifier} {ProvisioningParameter.TypeName(parameter.Type)}");
            text.Append(parameter.Value.IsEmpty ? "\n\n" : $" = {parameter.Value.Compile()}\n\n");
        }

        foreach (var variable in constructs.OfType<ProvisioningVariable>())
        {
            text.Append($"var {variable.BicepIdentifier} = {variable.Value.Compile()}\n\n");
        }

        foreach (var resource in constructs.OfType<ProvisionableResource>())
        {
            text.Append(resource.Write()).Append('\n');
        }

        foreach (var output in constructs.OfType<ProvisioningOutput>())
        {
            text.Append($"output {output.BicepIdentifier} {ProvisioningParameter.TypeName(output.Type)} = {output.Value.Compile()}\n\n");
        }

        return new Dictionary<string, string> { [Infrastructure.BicepName + ".bicep"] = text.ToString().TrimEnd() + "\n" };
    }
}

public sealed class ProvisioningParameter(string bicepIdentifier, Type type) : NamedProvisionableConstruct(bicepIdentifier)
{
    public Type Type { get; } = type;
    public BicepValue Value { get; set; } = new BicepValue<string>();
    public string? Description { get; set; }
    public bool IsSecure { get; set; }

    internal static string TypeName(Type type) =>
        type == typeof(string) ? "string" : type == typeof(int) || type == typeof(long) ? "int" : type == typeof(bool) ? "bool" : "object";
}

public sealed class ProvisioningVariable(string bicepIdentifier, Type type) : NamedProvisionableConstruct(bicepIdentifier)
{
    public Type Type { get; } = type;
    public BicepValue Value { get; set; } = new BicepValue<string>();
}

public sealed class ProvisioningOutput(string bicepIdentifier, Type type) : NamedProvisionableConstruct(bicepIdentifier)
{
    public Type Type { get; } = type;
    public BicepValue Value { get; set; } = new BicepValue<string>();
}
