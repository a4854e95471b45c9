namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Api has no fields.
/// </summary>
public class Api : IEquatable<Api?>
{
    public override bool Equals(object? obj)
    {
        return this.Equals(obj as Api);
    }

    public bool Equals(Api? other)
    {
        // Every Api instance compares equal to every other one, and to nothing else.
        return other is not null;
    }

    public override int GetHashCode()
    {
        // A constant hash is consistent with all instances being equal.
        return HashCode.Combine(1);
    }

    public static bool operator ==(Api left, Api right)
    {
        return EqualityComparer<Api>.Default.Equals(left, right);
    }

    public static bool operator !=(Api left, Api right)
    {
        return !(left == right);
    }
}
