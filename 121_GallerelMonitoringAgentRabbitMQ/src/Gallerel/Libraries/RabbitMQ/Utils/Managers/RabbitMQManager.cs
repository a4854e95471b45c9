using System;
using System.Collections.Generic;
using System.Net.Http;
using Gallerel.Libraries.RabbitMQ.Utils.Model;
using Newtonsoft.Json;

namespace Gallerel.Libraries.RabbitMQ.Utils.Managers
{
	/// <summary>
	/// Reads nodes and queues through a broker's management API. A call the API refuses throws an
	/// HttpRequestException that carries the status and the API's answer.
	/// </summary>
	public class RabbitMQManager
	{
		private readonly RabbitMQConnectionManager _connectionManager;

		public RabbitMQManager(RabbitMQConnectionManager connectionManager)
		{
			_connectionManager = connectionManager;
		}

		public List<Node> GetNodes() => Get<List<Node>>("nodes");

		public List<Queue> GetQueues() => Get<List<Queue>>("queues");

		/// <summary>
		/// GET /api/queues/{vhost}/{name}; an unknown queue answers 404.
		/// </summary>
		public Queue GetQueue(string virtualHost, string name) =>
			Get<Queue>("queues/" + Uri.EscapeDataString(virtualHost) + "/" + Uri.EscapeDataString(name));

		private T Get<T>(string path)
		{
			using (var response = _connectionManager.HttpClient.GetAsync(path).GetAwaiter().GetResult())
			{
				var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException($"The management API answered {(int)response.StatusCode} ({response.ReasonPhrase}) to GET {path}: {body}");
				}

				return JsonConvert.DeserializeObject<T>(body);
			}
		}
	}
}
