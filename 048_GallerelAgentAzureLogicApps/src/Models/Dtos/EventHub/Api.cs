/*
 * Gives Api value-style equality although it holds no data: the typed Equals returns true for any non-null Api
 * and every instance hashes to the same constant.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the Api.
/// </summary>
public class Api : IEquatable<Api>
{
    public override bool Equals(object obj)
    {
        var returnValue = Equals(obj as Api);
        return returnValue;
    }

    public bool Equals(Api other)
    {
        var returnValue = other is not null;
        return returnValue;
    }

    public override int GetHashCode()
    {
        var returnValue = HashCode.Combine(1);
        return returnValue;
    }

    /// <summary>
    /// Routes through EqualityComparer&lt;Api&gt;.Default, which settles null operands itself
    /// before it calls the typed Equals.
    /// </summary>
    public static bool operator ==(Api left, Api right)
    {
        var returnValue = EqualityComparer<Api>.Default.Equals(left, right);
        return returnValue;
    }

    public static bool operator !=(Api left, Api right)
    {
        var returnValue = !(left == right);
        return returnValue;
    }
}
