// Stand-in for Azure.Provisioning (Azure.Provisioning.Expressions): Bicep expression nodes that print as Bicep text.
using System.Globalization;

namespace Azure.Provisioning.Expressions;

public abstract class BicepExpression
{
    public override string ToString() => Write();

    internal abstract string Write();

    internal static string Quote(string value) => "'" + value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n")
        .Replace("\r", "\\r").Replace("\t", "\\t").Replace("${", "\\${") + "'";
}

public sealed class StringLiteralExpression(string value) : BicepExpression
{
    public string Value { get; } = value;
    internal override string Write() => Quote(Value);
}

public sealed class IntLiteralExpression(long value) : BicepExpression
{
    public long Value { get; } = value;
    internal override string Write() => Value.ToString(CultureInfo.InvariantCulture);
}

public sealed class BoolLiteralExpression(bool value) : BicepExpression
{
    public bool Value { get; } = value;
    internal override string Write() => Value ? "true" : "false";
}

public sealed class NullLiteralExpression : BicepExpression
{
    internal override string Write() => "null";
}

public sealed class IdentifierExpression(string name) : BicepExpression
{
    public string Name { get; } = name;
    internal override string Write() => Name;
}

public sealed class MemberExpression(BicepExpression value, string member) : BicepExpression
{
    public BicepExpression Value { get; } = value;
    public string Member { get; } = member;
    internal override string Write() => $"{Value.Write()}.{Member}";
}

public sealed class IndexExpression(BicepExpression value, BicepExpression index) : BicepExpression
{
    public BicepExpression Value { get; } = value;
    public BicepExpression Index { get; } = index;
    internal override string Write() => $"{Value.Write()}[{Index.Write()}]";
}

public sealed class FunctionCallExpression(BicepExpression function, params BicepExpression[] arguments) : BicepExpression
{
    public BicepExpression Function { get; } = function;
    public BicepExpression[] Arguments { get; } = arguments;
    internal override string Write() => $"{Function.Write()}({string.Join(", ", Arguments.Select(a => a.Write()))})";
}

public sealed class ArrayExpression(params BicepExpression[] values) : BicepExpression
{
    public BicepExpression[] Values { get; } = values;
    internal override string Write() => "[" + string.Join(", ", Values.Select(v => v.Write())) + "]";
}

public sealed class InterpolatedStringExpression(BicepExpression[] values) : BicepExpression
{
    public BicepExpression[] Values { get; } = values;

    internal override string Write() => "'" + string.Concat(Values.Select(v => v is StringLiteralExpression s
        ? Quote(s.Value)[1..^1]
        : "${" + v.Write() + "}")) + "'";
}

/// <summary>
/// The library's enum has more operators, such as not-equal and multiplication, which this stub
/// cannot express.
/// </summary>
public enum BinaryBicepOperator { Equal, GreaterThan, And, Or, Add, Subtract }

public sealed class BinaryExpression(BicepExpression left, BinaryBicepOperator op, BicepExpression right) : BicepExpression
{
    public BicepExpression Left { get; } = left;
    public BinaryBicepOperator Operator { get; } = op;
    public BicepExpression Right { get; } = right;

    internal override string Write() => $"({Left.Write()} {Token(Operator)} {Right.Write()})";

    private static string Token(BinaryBicepOperator op) => op switch
    {
        BinaryBicepOperator.Equal => "==", BinaryBicepOperator.GreaterThan => ">",
        BinaryBicepOperator.And => "&&", BinaryBicepOperator.Or => "||",
        BinaryBicepOperator.Add => "+", _ => "-",
    };
}

public enum UnaryBicepOperator { Not }

public sealed class UnaryExpression(UnaryBicepOperator op, BicepExpression value) : BicepExpression
{
    public UnaryBicepOperator Operator { get; } = op;
    public BicepExpression Value { get; } = value;
    internal override string Write() => "!" + Value.Write();
}

public sealed class ConditionalExpression(BicepExpression condition, BicepExpression whenTrue, BicepExpression whenFalse) : BicepExpression
{
    public BicepExpression Condition { get; } = condition;
    public BicepExpression WhenTrue { get; } = whenTrue;
    public BicepExpression WhenFalse { get; } = whenFalse;
    internal override string Write() => $"({Condition.Write()} ? {WhenTrue.Write()} : {WhenFalse.Write()})";
}
