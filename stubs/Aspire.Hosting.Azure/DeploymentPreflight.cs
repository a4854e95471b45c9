// Stand-in for Azure Resource Manager's template evaluation (no Azure here): before a module is written, its variables are
// evaluated with the parameter values known at publish time, as ARM evaluates them at deployment, so a fail() reached
// with those values stops the publish with its message. Values not known here (outputs, secrets, resources) leave the
// expressions that read them unevaluated.
using Aspire.Hosting.ApplicationModel;
using Azure.Provisioning;
using Azure.Provisioning.Expressions;

namespace Aspire.Hosting.Azure;

internal static class DeploymentPreflight
{
    private static readonly object Unknown = new();

    public static async Task CheckAsync(AzureResourceInfrastructure infrastructure, CancellationToken cancellationToken)
    {
        var values = new Dictionary<string, object?>(StringComparer.Ordinal);
        var constructs = infrastructure.GetProvisionableResources().ToList();
        foreach (var parameter in constructs.OfType<ProvisioningParameter>())
        {
            object? value = Unknown;
            if (infrastructure.AspireResource.Parameters.TryGetValue(parameter.BicepIdentifier, out var aspireValue)
                && aspireValue is ParameterResource resource && !resource.Secret)
            {
                try
                {
                    value = await resource.GetValueAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    value = Unknown;
                }
            }
            else if (!parameter.Value.IsEmpty)
            {
                value = Evaluate(parameter.Value.Compile(), values);
            }

            values[parameter.BicepIdentifier] = value;
        }

        foreach (var variable in constructs.OfType<ProvisioningVariable>())
        {
            try
            {
                values[variable.BicepIdentifier] = Evaluate(variable.Value.Compile(), values);
            }
            catch (TemplateFailure failure)
            {
                throw new DistributedApplicationException(
                    $"Deployment of '{infrastructure.AspireResource.Name}' fails with the parameters given: {failure.Message}");
            }
        }
    }

    private static object? Evaluate(BicepExpression expression, IReadOnlyDictionary<string, object?> values)
    {
        switch (expression)
        {
            case StringLiteralExpression s: return s.Value;
            case IntLiteralExpression i: return i.Value;
            case BoolLiteralExpression b: return b.Value;
            case NullLiteralExpression: return null;
            case IdentifierExpression id: return values.TryGetValue(id.Name, out var value) ? value : Unknown;
            case ArrayExpression array: return Known(array.Values.Select(v => Evaluate(v, values)).ToList());
            case InterpolatedStringExpression text:
                var parts = text.Values.Select(v => Evaluate(v, values)).ToList();
                return parts.Contains(Unknown) ? Unknown : string.Concat(parts.Select(p => Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture)));
            case ConditionalExpression conditional:
                return Evaluate(conditional.Condition, values) switch
                {
                    true => Evaluate(conditional.WhenTrue, values),
                    false => Evaluate(conditional.WhenFalse, values),
                    _ => Unknown,
                };
            case UnaryExpression unary:
                return Evaluate(unary.Value, values) is bool operand ? !operand : Unknown;
            case BinaryExpression binary:
                return Binary(binary, values);
            case IndexExpression index:
                // An index outside the array or string gives Unknown here, so publishing goes on,
                // while ARM fails the deployment on it.
                return (Evaluate(index.Value, values), Evaluate(index.Index, values)) switch
                {
                    (List<object?> list, long i) when i >= 0 && i < list.Count => list[(int)i],
                    (string s, long i) when i >= 0 && i < s.Length => s[(int)i].ToString(),
                    _ => Unknown,
                };
            case FunctionCallExpression { Function: IdentifierExpression function } call:
                var arguments = call.Arguments.Select(a => Evaluate(a, values)).ToList();
                if (function.Name == "fail" && arguments is [string message])
                {
                    throw new TemplateFailure(message);
                }

                return arguments.Contains(Unknown) ? Unknown : Function(function.Name, arguments);
            default:
                return Unknown;
        }
    }

    private static object? Binary(BinaryExpression binary, IReadOnlyDictionary<string, object?> values)
    {
        var left = Evaluate(binary.Left, values);
        // && and || stop at a deciding left side, as ARM does.
        if (binary.Operator == BinaryBicepOperator.And && left is false || binary.Operator == BinaryBicepOperator.Or && left is true)
        {
            return left;
        }

        var right = Evaluate(binary.Right, values);
        if (left == Unknown || right == Unknown)
        {
            return Unknown;
        }

        // Operators not matched here give Unknown, so a fail() that depends on them is not
        // reached, although ARM evaluates every operator.
        return (binary.Operator, left, right) switch
        {
            (BinaryBicepOperator.Equal, _, _) => Equals(left, right),
            (BinaryBicepOperator.And, bool, bool r) => r,
            (BinaryBicepOperator.Or, bool, bool r) => r,
            (BinaryBicepOperator.GreaterThan, long l, long r) => l > r,
            (BinaryBicepOperator.Add, long l, long r) => l + r,
            (BinaryBicepOperator.Subtract, long l, long r) => l - r,
            _ => Unknown,
        };
    }

    private static object? Function(string name, List<object?> arguments) => (name, arguments) switch
    {
        ("length", [string s]) => (long)s.Length,
        ("length", [List<object?> list]) => (long)list.Count,
        ("empty", [null]) => true,
        ("empty", [string s]) => s.Length == 0,
        ("empty", [List<object?> list]) => list.Count == 0,
        ("split", [string s, string separator]) => s.Split(separator).Cast<object?>().ToList(),
        ("contains", [List<object?> list, var item]) => list.Contains(item),
        ("contains", [string s, string part]) => s.Contains(part, StringComparison.OrdinalIgnoreCase),
        ("startsWith", [string s, string prefix]) => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase),
        ("toLower", [string s]) => s.ToLowerInvariant(),
        ("int", [string s]) when long.TryParse(s, out var n) => n,
        ("int", [long n]) => n,
        _ => Unknown,
    };

    private static object Known(List<object?> items) => items.Contains(Unknown) ? Unknown : items;

    private sealed class TemplateFailure(string message) : Exception(message);
}
