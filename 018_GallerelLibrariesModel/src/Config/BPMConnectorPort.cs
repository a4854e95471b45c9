/*
 * Side of a BPM shape a connector attaches to; None is 0.
 */
namespace Gallerel.Libraries.Model.Config
{
    public enum BPMConnectorPort
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4
    }
}
