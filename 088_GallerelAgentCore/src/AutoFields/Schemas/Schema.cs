using Gallerel.Agent.Core.AutoFields.Schemas.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Schemas
{
    /// <summary>
    /// Base of every field and container schema; each kind says how it serializes the three members.
    /// </summary>
    public abstract class Schema : ISchema
    {
        public abstract string property { get; set; }

        public abstract string type { get; set; }

        public abstract string description { get; set; }
    }
}
