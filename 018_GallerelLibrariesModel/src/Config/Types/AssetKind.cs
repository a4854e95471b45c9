/*
 * Two asset kinds stored in a byte; zero matches neither member.
 */
namespace Gallerel.Libraries.Model.Config.Types
{
    public enum AssetKind : byte
    {
        Image = 1,
        File = 2
    }
}
