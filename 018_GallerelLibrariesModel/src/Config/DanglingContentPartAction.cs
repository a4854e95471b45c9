namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// What to do with the content under a dangling <see cref="DocumentProfilePartKind.Content"/> part at import, sibling pattern to <see cref="DanglingContentPartPlacement"/>.
    /// </summary>
    public enum DanglingContentPartAction : byte
    {
        /// <summary>Delete the dangling content together with its part.</summary>
        Delete = 0,

        /// <summary>Move the content into the importing profile's authored body, preserving the author's prose.</summary>
        Move = 1,
        MoveToContentPart = Move,
    }
}
