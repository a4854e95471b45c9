/*
 * Abstract base that turns the three ISchema members into abstract properties, so every concrete
 * schema declares its own overrides for them.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    public abstract class Schema : ISchema
    {
        public abstract string description { get; set; }
        public abstract string type { get; set; }
        public abstract string property { get; set; }
    }
}
