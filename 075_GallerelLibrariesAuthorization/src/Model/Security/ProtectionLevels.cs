/*
 * Defines access-control flags in which each named value has its own bit. A set of permissions is
 * formed with bitwise OR and tested with HasFlag or bitwise AND.
 */
using System;

namespace Gallerel.Libraries.Authorization.Model.Security
{
    [Flags]
    public enum ProtectionLevels
    {
        /// <summary>
        /// None is zero, so HasFlag(None) is true for every value.
        /// </summary>
        None = 0x0,
        Authenticated = 0x1,
        Administrator = 0x2,

        // Access: ability to read data returned from Gallerel
        Access = 0x4,

        // Create: ability to create instances of models in Gallerel
        Create = 0x8,

        // Modify: ability to modify data and operational aspects such as start/stop instance of models in Gallerel
        Modify = 0x10,

        LogViews = 0x20,

        MonitorViews = 0x40,

        /// <summary>
        /// These decimal values are the next single bits after MonitorViews, as the hex notes show,
        /// so they combine with the other flags.
        /// </summary>
        Repository = 128, //0x80
        Repository_A = 256, //0x100
        Repository_AC = 512, //0x200
        Repository_M = 1024, //0x400
        Repository_C = 2048 //0x800
    }
}
