namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Specifies the direction of a C4 relationship.
/// </summary>
public enum C4RelationshipDirection
{
    /// <summary>Default direction.</summary>
    Default = 0,
    /// <summary>Forward direction.</summary>
    Forward = 1,
    /// <summary>Downward direction.</summary>
    Down = 2,
    /// <summary>Upward direction.</summary>
    Up = 3,
    /// <summary>Left direction.</summary>
    Left = 4,
    /// <summary>Right direction.</summary>
    Right = 5,
    /// <summary>Backward direction.</summary>
    Back = 6,
    /// <summary>Neighbor direction (no specific direction).</summary>
    Neighbor = 7,
    Downstream = Down,
    DTR = Right,
    RTL = Left,
}
