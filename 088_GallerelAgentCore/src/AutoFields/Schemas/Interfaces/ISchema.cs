/*
 * Common shape of form schema entries: property name, type name and description.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Core.AutoFields.Schemas.Interfaces
{
    public interface ISchema
    {
        string property { get; set; }

        string type { get; set; }

        string description { get; set; }
    }
}
