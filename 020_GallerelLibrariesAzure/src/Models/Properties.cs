/*
 * Holds a name, a state string and a UTC modification time.
 */
namespace Gallerel.Libraries.Azure.Models
{
    using System;

    public class Properties
    {
        public DateTime LastModifiedTimeUtc { get; set; }

        public string Name { get; set; }

        public string State { get; set; }
    }
}
