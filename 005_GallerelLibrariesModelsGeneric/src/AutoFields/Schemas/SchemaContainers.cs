/*
 * Builds a set of tab or accordion containers, each wrapping a group of child schemas, serialized
 * as one schema entry. The container kind is fixed at construction through containerType. Every
 * AddSchemaInContainer call creates a new SchemaTab or SchemaAcordion of that kind, copies the
 * given schemas into it and appends it to containers. The serialized type string is the
 * ContainerType name.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Containers.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaContainers : Schema
    {
        [JsonIgnore]
        public ContainerType containerType { get; set; }

        public SchemaContainers(ContainerType fieldType)
        {
            // Starts with empty property and description and an empty container list, so adding
            // and serializing need no further setup.
            property = "";
            containerType = fieldType;
            description = "";
            containers = new List<ISchemaContainer>();
        }

        public override string property { get; set; }

        public override string type
        {
            get => System.Enum.GetName(typeof(ContainerType), containerType);
            set { }
        }

        public override string description { get; set; }

        public List<ISchemaContainer> containers { get; set; }

        /// <summary>
        /// Adds a schema to a container
        /// </summary>
        /// <param name="containerId">The container identifier.</param>
        /// <param name="containerName">Name of the container.</param>
        /// <param name="schema">The schema.</param>
        public void AddSchemaInContainer(string containerId, string containerName, ISchema schema)
        {
            var schemas = new List<ISchema>();
            schemas.Add(schema);
            AddSchemaInContainer(containerId, containerName, schemas);
        }

        /// <summary>
        /// Adds a schemas to a container
        /// </summary>
        /// <param name="containerId">The container identifier.</param>
        /// <param name="containerName">Name of the container.</param>
        /// <param name="schemas">The schemas.</param>
        public void AddSchemaInContainer(string containerId, string containerName, List<ISchema> schemas)
        {
            ISchemaContainer container = null;
            if (containerType == ContainerType.tab)
            {
                var containerTab = new SchemaTab(containerId, containerName);
                // AddRange copies the items, so later changes to the caller's list don't reach the
                // container; a null list throws.
                containerTab.schema.AddRange(schemas);
                container = (ISchemaContainer)containerTab;
            }
            else if (containerType == ContainerType.accordion)
            {
                var containerTab = new SchemaAcordion(containerId, containerName);
                containerTab.schema.AddRange(schemas);
                container = (ISchemaContainer)containerTab;
            }
            else
            {
                // Any ContainerType other than tab or accordion makes every add fail here, before
                // anything has been changed.
                throw new Exception("Missing Container Type In Schema Containers AddSchemaInContainer method!");
            }

            if (container != null)
            {
                // Containers are appended in call order; reusing a containerId adds a second
                // container rather than replacing the first.
                containers.Add(container);
            }
        }
    }
}
