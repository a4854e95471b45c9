/*
 * Binds a Data Factory pipeline resource. Pipeline adds a properties block to the shared resource
 * fields. PipelineProperties keeps annotations, activities and run dimensions as untyped object,
 * so any activity shape is held as received. The second namespace holds the small types the
 * properties refer to for folder, parameters, variables and policy. Subscription and resource
 * group come from splitting the resource Id, as in the other models here.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline
{
    using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses;

    public class Pipeline : AzureResource
    {
        [JsonProperty("properties")]
        public PipelineProperties Properties { get; set; }

        /// <summary>
        /// Splitting /subscriptions/s1/resourceGroups/rg1/... on '/' puts rg1 at index 4. A blank
        /// or slash-free Id gives null, and a slashed Id with fewer than five parts throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string ResourceGroupName => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[4] : null;
        /// <summary>
        /// Unlike ResourceGroupName, a blank or slash-free Id is returned unchanged instead of
        /// null, so this can yield the whole Id string or null.
        /// </summary>
        public string SubscriptionId => !string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/") ? this.Id.Split('/')[2] : this.Id;
    }

    public class PipelineProperties
    {
        [JsonProperty("annotations")]
        public object[] Annotations { get; set; }

        [JsonProperty("activities")]
        public object[] Activities { get; set; }

        /// <summary>
        /// Non-nullable int, so a missing concurrency reads as 0.
        /// </summary>
        [JsonProperty("concurrency")]
        public int Concurrency { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("folder")]
        public Folder Folder { get; set; }

        /// <summary>
        /// Keyed by parameter name. Each ParameterSpecification holds a default value of any JSON
        /// shape and its type as a string.
        /// </summary>
        [JsonProperty("parameters")]
        public Dictionary<string, ParameterSpecification> Parameters { get; set; }

        [JsonProperty("policy")]
        public PipelinePolicy Policy { get; set; }

        [JsonProperty("runDimensions")]
        public object RunDimensions { get; set; }

        /// <summary>
        /// Keyed by variable name, shaped like Parameters: an untyped default value plus a type
        /// string.
        /// </summary>
        [JsonProperty("variables")]
        public Dictionary<string, VariableSpecification> Variables { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}

namespace Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline.PropertiesClasses
{
    public class Folder
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class ParameterSpecification
    {
        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Inherits the array, bool and string names from VariableType and adds float, int, object and
    /// secureString, each as its own string property.
    /// </summary>
    public class ParameterType : VariableType
    {
        [JsonProperty("float")]
        public string Float { get; set; }

        [JsonProperty("int")]
        public string Int { get; set; }

        [JsonProperty("object")]
        public string Object { get; set; }

        [JsonProperty("secureString")]
        public string SecureString { get; set; }
    }

    public class PipelineElapsedTimeMetricPolicy
    {
        /// <summary>
        /// Typed object, so the duration's JSON form is kept without conversion.
        /// </summary>
        [JsonProperty("duration")]
        public object Duration { get; set; }
    }

    public class PipelinePolicy
    {
        [JsonProperty("elapsedTimeMetric")]
        public PipelineElapsedTimeMetricPolicy ElapsedTimeMetric { get; set; }
    }

    public class VariableSpecification
    {
        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class VariableType
    {
        [JsonProperty("array")]
        public string Array { get; set; }

        [JsonProperty("bool")]
        public string Bool { get; set; }

        [JsonProperty("string")]
        public string String { get; set; }
    }
}
