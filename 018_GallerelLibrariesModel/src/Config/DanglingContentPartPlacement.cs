namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Where moved content of a dangling <see cref="DocumentProfilePartKind.Content"/> part is placed, sibling pattern to <see cref="DanglingContentPartAction"/>.
    /// </summary>
    public enum DanglingContentPartPlacement : byte
    {
        /// <summary>Append the content.</summary>
        Append = 0,

        /// <summary>Prepend the content.</summary>
        Prepend = 1,
        Before = Prepend,
    }
}
