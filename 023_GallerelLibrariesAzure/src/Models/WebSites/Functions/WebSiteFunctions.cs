/*
 * Models the functions listed under a function app. Function derives its site name from the
 * inherited Name and wraps FunctionProperties, whose keys mix snake_case such as "script_href"
 * with camelCase "isDisabled", exactly as the attributes spell them. Config holds the function's
 * bindings. A single Binding class covers every binding kind, so only the members that kind uses
 * get filled.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.WebSites.Functions
{
  public class Function : Gallerel.Libraries.Azure.Models.Base.AzureResource
  {
    public string SiteName
    {
      get
      {
        // Without a slash, Name is returned unchanged, including when it is null or blank.
        if (!string.IsNullOrWhiteSpace(this.Name) && this.Name.Contains("/"))
        {
          // For "mysite/HttpTrigger1", Split yields "mysite" and "HttpTrigger1", and index 0 gives
          // "mysite"; any further segments are ignored.
          return this.Name.Split('/')[0];
        }
        return this.Name;
      }
    }

    [JsonProperty("properties")]
    public FunctionProperties Properties { get; set; }
  }

  public class FunctionProperties
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("function_app_id")]
    public string FunctionAppId { get; set; }

    [JsonProperty("script_root_path_href")]
    public string ScriptRootPathHref { get; set; }

    [JsonProperty("script_href")]
    public string ScriptHref { get; set; }

    [JsonProperty("config_href")]
    public string ConfigHref { get; set; }

    [JsonProperty("test_data_href")]
    public string TestDataHref { get; set; }

    [JsonProperty("secrets_file_href")]
    public string SecretsFileHref { get; set; }

    /// <summary>
    /// Gets or sets the URL for this Function.
    /// </summary>
    [JsonProperty("href")]
    public string Href { get; set; }

    /// <summary>
    /// Gets or sets the config of the function.
    /// </summary>
    [JsonProperty("config")]
    public Config Config { get; set; }

    /// <summary>
    /// Gets or sets the file for the function.
    /// </summary>
    [JsonProperty("files")]
    public dynamic Files { get; set; }

    /// <summary>
    /// Gets or sets the test data for the latest run of the function.
    /// </summary>
    [JsonProperty("test_data")]
    public string TestData { get; set; }

    [JsonProperty("invoke_url_template")]
    public string InvokeUrlTemplate { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }

    /// <summary>
    /// A missing "isDisabled" key leaves false.
    /// </summary>
    [JsonProperty("isDisabled")]
    public bool IsDisabled { get; set; }
  }

  public class Config
  {
    [JsonProperty("bindings")]
    public List<Binding> Bindings { get; set; }
  }

  /// <summary>
  /// Members for binding kinds that do not apply stay null, and CreateLeaseCollectionIfNotExists
  /// stays false.
  /// </summary>
  public class Binding
  {
    [JsonProperty("authLevel")]
    public string AuthLevel { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("direction")]
    public string Direction { get; set; }

    /// <summary>
    /// Null when the binding carries no "methods" key.
    /// </summary>
    [JsonProperty("methods")]
    public List<string> Methods { get; set; }

    [JsonProperty("queueName")]
    public string QueueName { get; set; }

    [JsonProperty("topicName")]
    public string TopicName { get; set; }

    [JsonProperty("subscriptionName")]
    public string SubscriptionName { get; set; }

    [JsonProperty("connection")]
    public string Connection { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("schedule")]
    public string Schedule { get; set; }

    [JsonProperty("eventHubName")]
    public string EventHubName { get; set; }

    [JsonProperty("cardinality")]
    public string Cardinality { get; set; }

    [JsonProperty("consumerGroup")]
    public string ConsumerGroup { get; set; }

    [JsonProperty("leaseCollectionName")]
    public string LeaseCollectionName { get; set; }

    [JsonProperty("connectionStringSetting")]
    public string ConnectionStringSetting { get; set; }

    [JsonProperty("databaseName")]
    public string DatabaseName { get; set; }

    [JsonProperty("collectionName")]
    public string CollectionName { get; set; }

    /// <summary>
    /// An absent key leaves false.
    /// </summary>
    [JsonProperty("createLeaseCollectionIfNotExists")]
    public bool CreateLeaseCollectionIfNotExists { get; set; }
  }
}
