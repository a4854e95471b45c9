using Gallerel.Libraries.Azure.Models.Storage;
using System;

namespace Gallerel.Agent.Azure.Models
{
    /// <summary>
    /// A blob found in a monitored container, or the error that kept the container from being read.
    /// </summary>
    public class BlobResult
    {
        public StorageBlob StorageBlob { get; set; }

        public Exception Exception { get; set; }
    }
}
