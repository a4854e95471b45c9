namespace Gallerel.MonitoringAgent.DellBoomi.App.Models
{
    /// <summary>
    /// Enum AtomType
    /// </summary>
    public enum AtomType
    {
        /// <summary>
        /// Names the kinds of runtime node the platform reports.
        /// </summary>
        Atom,
        Molecule,
        AtomCloud
    }
}
