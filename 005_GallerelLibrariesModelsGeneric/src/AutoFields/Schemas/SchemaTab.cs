/*
 * Describes a tab container that holds child schemas. SchemaContainers builds one for each
 * AddSchemaInContainer call when its type is tab.
 */
namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    using Newtonsoft.Json;
    using Gallerel.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Types;
    using System.Collections.Generic;

    public class SchemaTab : Schema, ISchemaContainer
    {
        public SchemaTab(string property, string name)
        {
            this.property = property;
            this.name = name;
            // Set only here through a private setter, so type always reports "tab". description
            // starts empty and schema starts as an empty list ready for AddRange.
            fieldType = ContainerType.tab;
            description = string.Empty;
            schema = new List<ISchema>();
        }

        public override string property { get; set; }

        public override string type
        {
            get => System.Enum.GetName(typeof(ContainerType), fieldType);
            set { }
        }

        public override string description { get; set; }

        [JsonIgnore]

        public ContainerType fieldType { get; private set; }

        public string name { get; set; }

        public List<ISchema> schema { get; set; }
    }
}
