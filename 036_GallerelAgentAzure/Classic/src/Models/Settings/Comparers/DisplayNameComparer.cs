using Gallerel.Libraries.Common.Generic;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.Settings.Comparers
{
    /// <summary>
    /// Blob containers and file shares are the same entry when their display names match, ignoring case.
    /// </summary>
    public class DisplayNameComparer : IEqualityComparer<BlobContainerSettings>, IEqualityComparer<FileShareSettings>
    {
        public bool Equals(BlobContainerSettings x, BlobContainerSettings y) => Strings.Compare(x?.DisplayName, y?.DisplayName, true);

        public int GetHashCode(BlobContainerSettings obj) => (obj.DisplayName ?? string.Empty).ToLowerInvariant().GetHashCode();

        public bool Equals(FileShareSettings x, FileShareSettings y) => Strings.Compare(x?.DisplayName, y?.DisplayName, true);

        public int GetHashCode(FileShareSettings obj) => (obj.DisplayName ?? string.Empty).ToLowerInvariant().GetHashCode();
    }

    /// <summary>
    /// Specific queues are the same entry when their names match, ignoring case.
    /// </summary>
    public class SpecificQueueComparer : IEqualityComparer<SpecificQueueSettings>
    {
        public bool Equals(SpecificQueueSettings x, SpecificQueueSettings y) => Strings.Compare(x?.Name, y?.Name, true);

        public int GetHashCode(SpecificQueueSettings obj) => (obj.Name ?? string.Empty).ToLowerInvariant().GetHashCode();
    }
}
