using Azure.Provisioning.Expressions;

#pragma warning disable AZPROVISION001 // Evaluation-only feature — see contributing docs

namespace Gallerel.Aspire.Hosting.AzureContainerApps;

/// <summary>
/// Small readable helpers for building Gallerel parameter-validation conditions without scattering raw Bicep
/// function strings through deployment code.
/// </summary>
public static class Bicep
{
    /// <summary>Creates a Bicep string literal.</summary>
    /// <param name="value">The literal value without quotes.</param>
    /// <returns>A Bicep string literal expression.</returns>
    public static BicepExpression Str(string value) => new StringLiteralExpression(value);

    /// <summary>Creates a Bicep integer literal.</summary>
    /// <param name="value">The integer value.</param>
    /// <returns>A Bicep integer literal expression.</returns>
    public static BicepExpression Int(int value) => new IntLiteralExpression(value);

    /// <summary>Calls a Bicep function.</summary>
    /// <param name="function">The Bicep function name.</param>
    /// <param name="arguments">The already-built argument expressions.</param>
    /// <returns>A Bicep function-call expression.</returns>
    public static BicepExpression Call(string function, params BicepExpression[] arguments)
        => new FunctionCallExpression(new IdentifierExpression(function), arguments);

    /// <summary>Creates an equality comparison.</summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>A Bicep equality expression.</returns>
    public static BicepExpression Eq(BicepExpression left, BicepExpression right)
        => new BinaryExpression(left, BinaryBicepOperator.Equal, right);

    /// <summary>Creates a greater-than comparison.</summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>A Bicep greater-than expression.</returns>
    public static BicepExpression Gt(BicepExpression left, BicepExpression right)
        => new BinaryExpression(left, BinaryBicepOperator.GreaterThan, right);

    /// <summary>Subtracts one numeric expression from another.</summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>A Bicep arithmetic expression.</returns>
    public static BicepExpression Sub(BicepExpression left, BicepExpression right)
        => new BinaryExpression(left, BinaryBicepOperator.Subtract, right);

    /// <summary>Combines two Boolean expressions with logical AND.</summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>A Bicep AND expression.</returns>
    public static BicepExpression And(BicepExpression left, BicepExpression right)
        => new BinaryExpression(left, BinaryBicepOperator.And, right);

    /// <summary>Combines two Boolean expressions with logical OR.</summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>A Bicep OR expression.</returns>
    public static BicepExpression Or(BicepExpression left, BicepExpression right)
        => new BinaryExpression(left, BinaryBicepOperator.Or, right);

    /// <summary>Negates a Boolean expression.</summary>
    /// <param name="value">The expression to negate.</param>
    /// <returns>A Bicep NOT expression.</returns>
    public static BicepExpression Not(BicepExpression value)
        => new UnaryExpression(UnaryBicepOperator.Not, value);

    /// <summary>Creates a conditional expression.</summary>
    /// <param name="condition">The Boolean condition.</param>
    /// <param name="whenTrue">The value when the condition is true.</param>
    /// <param name="whenFalse">The value when the condition is false.</param>
    /// <returns>A Bicep ternary expression.</returns>
    public static BicepExpression If(BicepExpression condition, BicepExpression whenTrue, BicepExpression whenFalse)
        => new ConditionalExpression(condition, whenTrue, whenFalse);

    /// <summary>Indexes a Bicep value.</summary>
    /// <param name="value">The value being indexed.</param>
    /// <param name="index">The zero-based index expression.</param>
    /// <returns>A Bicep indexing expression.</returns>
    public static BicepExpression Index(BicepExpression value, BicepExpression index)
        => new IndexExpression(value, index);

    /// <summary>Creates a Bicep array literal.</summary>
    /// <param name="values">The array elements.</param>
    /// <returns>A Bicep array expression.</returns>
    public static BicepExpression Array(params BicepExpression[] values)
        => new ArrayExpression(values);

    /// <summary>
    /// Checks a value is a GUID-shaped identifier (36 characters in five hyphen-separated groups).
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>A Bicep Boolean expression.</returns>
    public static BicepExpression IsGuid(BicepExpression value)
        => And(Eq(Call("length", value), Int(36)), Eq(Call("length", Call("split", value, Str("-"))), Int(5)));

    /// <summary>
    /// Checks a value belongs to an allowed set.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="allowed">The allowed string values.</param>
    /// <returns>A Bicep Boolean expression.</returns>
    public static BicepExpression IsOneOf(BicepExpression value, params string[] allowed)
        => Call("contains", new ArrayExpression(allowed.Select(Str).ToArray()), value);

    /// <summary>
    /// Checks a value starts with a lower-case-normalised prefix.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <param name="prefix">The expected lower-case prefix.</param>
    /// <returns>A Bicep Boolean expression.</returns>
    public static BicepExpression StartsWithIgnoreCase(BicepExpression value, string prefix)
        => Call("startsWith", Call("toLower", value), Str(prefix));

    /// <summary>
    /// Checks a value is absent or empty (null, empty string, or empty array).
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>A Bicep Boolean expression.</returns>
    public static BicepExpression Empty(BicepExpression value)
        => Call("empty", value);
}
