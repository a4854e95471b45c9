/*
 * A classic-model disk record with its affinity group, OS, location, size in GB, media link, name,
 * source image, creation time and IO type.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachinesClassic
{
    using System;

    public class Disk
    {
        public string AffinityGroup { get; set; }

        /// <summary>
        /// A plain string here, not the separate AttachedTo class with its three name fields.
        /// </summary>
        public string AttachedTo { get; set; }

        public OS OS { get; set; }

        public string Location { get; set; }

        public int LogicalSizeInGB { get; set; }

        public string MediaLink { get; set; }

        public string Name { get; set; }

        public string SourceImageName { get; set; }

        public DateTime CreatedTime { get; set; }

        public string IOType { get; set; }
    }
}
