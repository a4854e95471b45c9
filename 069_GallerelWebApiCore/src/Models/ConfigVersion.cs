/*
 * Holds one Version string; without a modifier the class is internal.
 */
using System;

namespace Gallerel.WebAPICore.Models
{
    class ConfigVersion
    {
        public string Version { get; set; }
    }
}
