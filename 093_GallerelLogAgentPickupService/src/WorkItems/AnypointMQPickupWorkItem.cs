using System;
using System.Net.Http;
using System.Text;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Each run empties one Anypoint MQ queue through the broker's REST API in its region (the EU control plane's
    /// when IsEuPanel is set), polling ActiveConsumers times ten messages at a time with the connected app's client
    /// credentials (UseConnectedApp) or the username and password. A message is acknowledged by its lock once logged,
    /// or once posted to the DeadLetterQueue (the queue's name and .DLQ when none is set) with the reason as a
    /// property; one whose transfer failed keeps its lock until it runs out and ends the run.
    /// </summary>
    public class AnypointMQPickupWorkItem : AsyncBasePickupWorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("AnypointMQPickupWorkItem");

        private readonly AnypointMQConfiguration _configuration;

        internal AnypointMQPickupWorkItem(double interval, string currentUser, AnypointMQConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"AnypointMQPickupWorkItem_[{index}]";
            _configuration = configuration;
        }

        protected override void Run()
        {
            RunPickup(_configuration, $"the Anypoint MQ queue '{_configuration.Queue}'", Pickup);
        }

        private int Pickup(Guid job)
        {
            var baseAddress = _configuration.IsEuPanel ? "https://mq-{0}.eu1.anypoint.mulesoft.com/api/v1/" : "https://mq-{0}.anypoint.mulesoft.com/api/v1/";

            using (var client = new HttpClient { BaseAddress = new Uri(string.Format(baseAddress, _configuration.RegionId)) })
            {
                client.DefaultRequestHeaders.Add("x-organization-id", _configuration.OrganizationId);

                var transferer = new Transferer(_log, _configuration,
                    id => Acknowledge(client, (JToken)id),
                    (id, reason) =>
                    {
                        var deadLetterQueue = string.IsNullOrWhiteSpace(_configuration.DeadLetterQueue) ? _configuration.Queue + ".DLQ" : _configuration.DeadLetterQueue;
                        Post(client, $"queues/{deadLetterQueue}/messages", new { messages = new[] { new { body = (string)((JToken)id)["body"], properties = new JObject { [Constants.DeadLetterReasonProperty] = reason } } } });
                        Acknowledge(client, (JToken)id);
                        _log.Error($"The Anypoint MQ message {((JToken)id)["messageId"]} was not logged to Gallerel and is moved to '{deadLetterQueue}': {reason}");
                    });

                while (true)
                {
                    var poll = JObject.Parse(Post(client, $"queues/{_configuration.Queue}/messages/consumers", new
                    {
                        clientId = _configuration.UseConnectedApp ? _configuration.ClientId : _configuration.Username,
                        clientSecret = _configuration.UseConnectedApp ? (string)_configuration.ClientSecret : (string)_configuration.Password,
                        maxMessages = Math.Max(1, _configuration.ActiveConsumers) * 10,
                        timeout = 10000
                    }));

                    var messages = poll["messages"] as JArray;
                    if (messages == null || messages.Count == 0)
                        return transferer.Count;

                    foreach (var message in messages)
                        transferer.Execute(message, (string)message["body"], job);
                }
            }
        }

        private static void Acknowledge(HttpClient client, JToken message)
        {
            Post(client, "messages/ack", new { messageId = (string)message["messageId"], lockId = (string)message["lockId"] });
        }

        private static string Post(HttpClient client, string requestUri, object content)
        {
            using (var body = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
            using (var response = client.PostAsync(requestUri, body).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
