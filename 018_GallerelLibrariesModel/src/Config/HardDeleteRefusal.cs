using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// One row of a hard-delete refusal payload: the identifier the admin sent in, the
    /// entity name (when known), and a stable reason code the GUI maps to a translation.
    /// </summary>
    [Serializable()]
    public class HardDeleteRefusal
    {
        /// <summary>Reason: entity is not soft-deleted yet; soft-delete first.</summary>
        public const string NotDeleted = "NotDeleted";

        /// <summary>Reason: entity is a system / well-known / default row, or referenced as a default by another entity.</summary>
        public const string Protected = "Protected";

        /// <summary>Reason: no entity exists for that id.</summary>
        public const string NotFound = "NotFound";

        /// <summary>
        /// Gets or sets the identifier the admin asked to hard-delete.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the entity display name when the endpoint can resolve it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the stable refusal reason code (see NotDeleted / Protected / NotFound).
        /// </summary>
        public string Reason { get; set; }
    }
}
