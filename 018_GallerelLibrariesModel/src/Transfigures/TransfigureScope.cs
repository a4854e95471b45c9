/*
 * Bit flags that select how a transfigure run handles changes, simple or complete handling, and
 * auditing, and which can be combined freely.
 */
namespace Gallerel.Libraries.Model.Transfigures
{
    [System.Flags]
    public enum TransfigureScope
    {
        None = 0,
        Changes = 1, // Bit 0 or 00000001, if started in UI then a Win Auth user will be assumed as changer
        Simple = 1 << 1, // Will add contract (not message types) on creation and remove the linked from updated service as a mandatory field
        Complete = 1 << 2, // Will add Message types on Create and update with warning info about redundant Message Types
        Audit = 1 << 3, // Bit 3 or 00001000, must be set to audit any completed action (create, read, update, delete)
        /// <summary>
        /// Auditing has the value 9 (1 | 8), so scope.HasFlag(Auditing) is true only when both
        /// Changes and Audit are set.
        /// </summary>
        Auditing = Changes | Audit // Changes + Audit
    }
}
