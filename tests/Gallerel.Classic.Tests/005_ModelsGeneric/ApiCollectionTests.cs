/*
 * Deserializes a reply holding one action item and checks how ApiCollection's ToObject turns its
 * items into objects: as a list, the one item's Data becomes one Action with its fields, and asked
 * for a single Action it gives that same item.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Newtonsoft.Json;

namespace Gallerel.Classic.Tests.ModelsGeneric
{
    public class ApiCollectionTests
    {
        private const string Body = "{\"Collection\":{\"Version\":\"1.0\",\"Href\":\"http://127.0.0.1/Actions\",\"Items\":[{\"Data\":{\"Name\":\"ClearErrors\",\"Method\":\"POST\",\"Fields\":[{\"Name\":\"resourceName\",\"Type\":\"string\"}]}}]}}";

        [Fact]
        public void AgentReplyReadsAsListAndAsSingleItem()
        {
            var collection = JsonConvert.DeserializeObject<ApiCollection>(Body);

            var actions = collection.ToObject<List<Action>>();
            Assert.Equal("ClearErrors", Assert.Single(actions).Name);
            Assert.Equal("resourceName", actions[0].Fields[0].Name);
            Assert.Equal("POST", collection.ToObject<Action>().Method);
        }

        [Fact]
        public void SeveralItemsGiveNoSingleObject()
        {
            var collection = JsonConvert.DeserializeObject<ApiCollection>(Body);
            // Adding the same item again makes two items; ToObject<Action> is then expected to
            // give null and ToBolean false.
            collection.Collection.Items.Add(collection.Collection.Items[0]);

            Assert.Null(collection.ToObject<Action>());
            Assert.False(collection.ToBolean());
        }
    }
}
