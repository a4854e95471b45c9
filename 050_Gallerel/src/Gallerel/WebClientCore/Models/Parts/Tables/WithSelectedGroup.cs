namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>Section of the "with selected" menu an action is listed in.</summary>
    public enum WithSelectedGroup
    {
        Own,
        Shared,
        Destructive,
        Delete
    }
}
