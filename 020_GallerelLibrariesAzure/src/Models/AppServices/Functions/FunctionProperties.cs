/*
 * Models a function's properties as Newtonsoft.Json reads them. Most keys are snake_case, while
 * "isDisabled" is camelCase. The nested Config holds a list of Binding entries, and each entry
 * uses one flat class for every trigger and binding kind. Any field that a given kind does not
 * send stays at its default.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.AppServices.Functions;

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

    [JsonProperty("href")]
    public string Href { get; set; }

    /// <summary>
    /// Wraps the bindings list, so the trigger and its input and output bindings sit under
    /// Config.Bindings.
    /// </summary>
    [JsonProperty("config")]
    public Config Config { get; set; }

    /// <summary>
    /// Typed as object so any JSON shape is accepted; Newtonsoft.Json fills it with a JToken for
    /// objects and arrays, which callers must inspect themselves.
    /// </summary>
    [JsonProperty("files")]
    public object Files { get; set; }

    [JsonProperty("test_data")]
    public string TestData { get; set; }

    [JsonProperty("invoke_url_template")]
    public string InvokeUrlTemplate { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; }

    /// <summary>
    /// Non-nullable, so a body without "isDisabled" reads as false, the same as an enabled
    /// function.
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
/// One class covers HTTP, queue, topic, timer, event hub and document-collection bindings, so for a
/// given binding only some fields are set and the rest stay null.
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
    /// Null when the binding sends no "methods" key, so callers should not assume an empty list.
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
    /// Non-nullable, so an absent key reads as false.
    /// </summary>
    [JsonProperty("createLeaseCollectionIfNotExists")]
    public bool CreateLeaseCollectionIfNotExists { get; set; }
}
