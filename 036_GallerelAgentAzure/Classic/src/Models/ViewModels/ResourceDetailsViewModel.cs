using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    /// <summary>
    /// The Details view of an Azure resource as Azure returned it: its name, id, location and tags,
    /// and its properties as name and value rows (nested ones by their dotted path).
    /// </summary>
    public class ResourceDetailsViewModel : BaseViewModel
    {
        public string Id { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; } = new List<KeyValuePair<string, string>>();

        internal static ResourceDetailsViewModel From(object resource, string categoryName, string subscriptionName, string resourceGroupName)
        {
            var json = JObject.FromObject(resource);
            string Read(string name) => (string)(json.GetValue(name, StringComparison.OrdinalIgnoreCase) as JValue);

            var view = new ResourceDetailsViewModel
            {
                Name = Read("name"),
                Id = Read("id"),
                Location = Read("location"),
                CategoryName = categoryName,
                SubscriptionName = subscriptionName,
                ResourceGroupName = resourceGroupName,
                ResourceType = Read("type"),
                Tags = ServiceApi.GetTags2((json.GetValue("tags", StringComparison.OrdinalIgnoreCase) as JObject)?.ToObject<Dictionary<string, string>>())
            };

            if (!string.IsNullOrEmpty(view.Id))
                view.LinkToAzurePortal = "https://portal.azure.com/#resource" + view.Id;

            // A resource without a properties member (a key vault, an app registration) shows its own members.
            var properties = json.GetValue("properties", StringComparison.OrdinalIgnoreCase) as JObject ?? json;
            AddRows(view.Properties, properties, string.Empty);
            return view;
        }

        private static void AddRows(List<KeyValuePair<string, string>> rows, JObject json, string prefix)
        {
            foreach (var property in json.Properties())
            {
                if (property.Value is JObject child)
                    AddRows(rows, child, prefix + property.Name + ".");
                else if (property.Value is JArray array)
                    rows.Add(new KeyValuePair<string, string>(prefix + property.Name, string.Join(", ", array.Select(i => i is JValue ? (string)i : i.ToString(Newtonsoft.Json.Formatting.None)))));
                else if (property.Value.Type != JTokenType.Null)
                    rows.Add(new KeyValuePair<string, string>(prefix + property.Name, (string)property.Value));
            }
        }
    }
}
