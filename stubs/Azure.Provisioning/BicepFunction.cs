// Stand-in for Azure.Provisioning: the Bicep functions and string interpolation the callers build expressions with.
using System.Text.RegularExpressions;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Primitives;

namespace Azure.Provisioning;

public static class BicepFunction
{
    /// <summary>An interpolated Bicep string; each hole holds a value, an expression, a parameter or plain text.</summary>
    public static BicepValue<string> Interpolate(FormattableString text)
    {
        var parts = new List<BicepExpression>();
        var position = 0;
        foreach (Match hole in Regex.Matches(text.Format, @"\{(\d+)\}"))
        {
            if (hole.Index > position)
            {
                parts.Add(new StringLiteralExpression(text.Format[position..hole.Index].Replace("{{", "{").Replace("}}", "}")));
            }

            parts.Add(BicepWriter.ToExpression(text.GetArgument(int.Parse(hole.Groups[1].Value))));
            position = hole.Index + hole.Length;
        }

        if (position < text.Format.Length)
        {
            parts.Add(new StringLiteralExpression(text.Format[position..].Replace("{{", "{").Replace("}}", "}")));
        }

        return new BicepValue<string>(new InterpolatedStringExpression(parts.ToArray()));
    }

    public static BicepValue<string> GetSubscriptionResourceId(params object[] parts) => Call("subscriptionResourceId", parts);

    public static BicepValue<string> CreateGuid(params object[] parts) => Call("guid", parts);

    public static BicepValue<string> GetUniqueString(params object[] parts) => Call("uniqueString", parts);

    public static BicepValue<string> GetResourceGroupId() => new(new MemberExpression(new FunctionCallExpression(new IdentifierExpression("resourceGroup")), "id"));

    public static BicepValue<string> GetResourceGroupLocation() => new(new MemberExpression(new FunctionCallExpression(new IdentifierExpression("resourceGroup")), "location"));

    private static BicepValue<string> Call(string name, object[] parts) =>
        new(new FunctionCallExpression(new IdentifierExpression(name), parts.Select(BicepWriter.ToExpression).ToArray()));
}
