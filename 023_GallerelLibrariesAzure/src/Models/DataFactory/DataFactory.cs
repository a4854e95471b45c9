/*
 * Models a Data Factory pipeline as Newtonsoft.Json reads it. Pipeline wraps a PipelineProperties
 * object and derives its subscription and resource group from the inherited Id path.
 * PipelineProperties holds the pipeline body: parameter and variable maps keyed by name, plus
 * nested folder and policy objects. Activities, annotations and default values vary in shape, so
 * they are typed dynamic and the serializer keeps them as raw JSON tokens instead of fixed
 * classes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.DataFactory
{
    #region Pipeline

    /// <value> 
    /// 
    ///      "properties": 
    ///      {
    ///          "annotations": [],
    ///          "activities": [
    ///              {
    ///                  "userProperties": [],
    ///                  "typeProperties": 
    ///                  {
    ///                      "source": 
    ///                      {
    ///                          "type": "BlobSource"
    ///                      },
    ///                      "sink": 
    ///                      {
    ///                          "type": "BlobSink"
    ///                      },
    ///                      "enableStaging": false
    ///                  },
    ///                  "name": "Copy data1",
    ///                  "type": "Copy",
    ///                  "dependsOn": [],
    ///                  "policy": 
    ///                  {
    ///                      "timeout": "7.00:00:00",
    ///                      "retry": 0,
    ///                      "retryIntervalInSeconds": 30,
    ///                      "secureOutput": false,
    ///                      "secureInput": false
    ///                  }
    ///              }
    ///          ],          
    ///          "variables": {
    ///              "strVar": {
    ///                  "type": "String",
    ///                  "defaultValue": "String Variable"
    ///              }
    ///          }
    ///      }
    /// </value>
    public class Pipeline : Gallerel.Libraries.Azure.Models.Base.AzureResource
    {
        /// <summary>
        /// Filled from the "properties" object of the pipeline JSON; it stays null if that key is
        /// absent.
        /// </summary>
        [JsonProperty("properties")]
        public PipelineProperties Properties { get; set; }

        /// <value>
        /// /subscriptions/[subscriptionId]/resourceGroups/[resourceGroupName]/providers/Microsoft.DataFactory/factories/[factoryName]/pipelines/[pipelineName]
        /// </value>
        public string ResourceGroupName
        {
            get
            {
                // The slash check stops a blank or plain-name Id from reaching the segment index
                // below; such an Id yields null.
                if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
                {
                    // Split keeps the empty string before the leading slash. For
                    // "/subscriptions/s1/resourceGroups/rg1/providers/..." index 0 is "", index 2
                    // is "s1" and index 4 is "rg1". An Id that has a slash but fewer than five
                    // segments throws IndexOutOfRangeException here.
                    return this.Id.Split('/')[4];
                }
                return null;
            }
        }

        /// <value>
        /// /subscriptions/[subscriptionId]/resourceGroups/[resourceGroupName]/providers/Microsoft.DataFactory/factories/[factoryName]/pipelines/[pipelineName]
        /// </value>
        public string SubscriptionId
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
                {
                    // Uses the same split as ResourceGroupName; index 2 is the segment after
                    // "subscriptions", e.g. "s1".
                    return this.Id.Split('/')[2];
                }
                // Unlike ResourceGroupName, a null, blank or slash-free Id comes back unchanged
                // rather than as null.
                return this.Id;
            }
        }
    }

    public class PipelineProperties
    {
        /// <summary>
        /// Dynamic arrays let each element keep its own JSON shape; Newtonsoft.Json returns the
        /// elements as JToken objects, so callers read their fields by key.
        /// </summary>
        [JsonProperty("annotations")]
        public dynamic[] Annotations { get; set; }

        [JsonProperty("activities")]
        public dynamic[] Activities { get; set; }

        /// <summary>
        /// An absent "concurrency" key leaves 0, the int default, so a 0 here cannot be told apart
        /// from a missing key.
        /// </summary>
        [JsonProperty("concurrency")]
        public int Concurrency { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("folder")]
        public Folder Folder { get; set; }

        /// <summary>
        /// Keyed by parameter name; each value gives the declared type and an optional default of
        /// any JSON shape.
        /// </summary>
        [JsonProperty("parameters")]
        public Dictionary<string, ParameterSpecification> Parameters { get; set; }

        [JsonProperty("policy")]
        public PipelinePolicy Policy { get; set; }

        [JsonProperty("runDimensions")]
        public dynamic RunDimensions { get; set; }

        [JsonProperty("variables")]
        public Dictionary<string, VariableSpecification> Variables { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class Folder
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class ParameterSpecification
    {
        [JsonProperty("defaultValue")]
        public dynamic DefaultValue { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Adds the float, int, object and secureString keys to the array, bool and string keys it
    /// inherits from VariableType, so one instance can carry all seven.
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
        /// Kept dynamic, so whatever value "duration" holds passes through without conversion.
        /// </summary>
        [JsonProperty("duration")]
        public dynamic Duration { get; set; }
    }

    public class PipelinePolicy
    {
        [JsonProperty("elapsedTimeMetric")]
        public PipelineElapsedTimeMetricPolicy ElapsedTimeMetric { get; set; }
    }

    /// <summary>
    /// Has the same two members as ParameterSpecification but is a separate type; it is used for
    /// the values of the Variables map.
    /// </summary>
    public class VariableSpecification
    {
        [JsonProperty("defaultValue")]
        public dynamic DefaultValue { get; set; }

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

    #endregion Pipeline
}
