namespace Gallerel.Libraries.Azure.Models.VirtualMachinesClassic;
public enum OS
{
    /// <summary>
    /// Linux.
    /// </summary>
    Linux,

    /// <summary>
    /// Windows.
    /// </summary>
    Windows,

    /// <summary>
    /// NULL stands for an unknown or unset OS; being last, it does not change the values of Linux
    /// and Windows.
    /// </summary>
    NULL
}
