/*
 * Maps package metadata from JSON keys to properties: a version, a type, an overall checksum, and
 * a list of per-file checksums. Each list entry pairs a file name with that file's checksum.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models
{
    public class PackageInformation
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fileChecksums")]
        public List<PackageInformationFileChecksums> FileChecksums { get; set; }

        [JsonProperty("checksum")]
        public string Checksum { get; set; }
    }

    public class PackageInformationFileChecksums
    {
        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("checksum")]
        public string Checksum { get; set; }
    }
}
