using System;

namespace Gallerel.Libraries.Models.Generic.ReleaseNotes
{
    /// <summary>
    /// One package of a product version as the upload page lists it.
    /// </summary>
    public class Package
    {
        public string Name { get; set; }

        public Version Version { get; set; }
    }
}
