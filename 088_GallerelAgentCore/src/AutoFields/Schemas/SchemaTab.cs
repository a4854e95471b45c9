/*
 * Container schema for a tab: it has a display name and a list of child schemas that starts empty,
 * and reports its type from ContainerType.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Containers.Interfaces;
using Gallerel.Agent.Core.AutoFields.Schemas.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;
using Gallerel.Agent.Core.Abstractions;

namespace Gallerel.Agent.Core.AutoFields.Schemas
{
    public class SchemaTab : Schema, ISchemaContainer
    {
        public SchemaTab(string property, string name)
        {
            this.property = property;
            this.name = name;
            fieldType = ContainerType.tab;
            // Description starts empty and the children start as a new list, so callers can add
            // entries at once without a null check.
            description = string.Empty;
            schema = new List<ISchema>();
        }

        /// <summary>
        /// The private setter keeps the container type at tab after construction.
        /// </summary>
        [JsonIgnore] public ContainerType fieldType { get; private set; }

        public override string property { get; set; }

        public override string type
        {
            get => Enum.GetName(typeof(ContainerType), fieldType);
            set => throw new NotImplementedException();
        }

        public override string description { get; set; }

        public string name { get; set; }

        public List<ISchema> schema { get; set; }
    }
}
