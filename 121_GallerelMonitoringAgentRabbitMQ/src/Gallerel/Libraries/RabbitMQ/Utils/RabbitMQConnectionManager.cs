using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Gallerel.Libraries.RabbitMQ.Utils
{
	/// <summary>
	/// An HTTP client for one broker's management API (for example http://localhost:15672/api),
	/// signed in with basic authentication.
	/// </summary>
	public class RabbitMQConnectionManager : IDisposable
	{
		public RabbitMQConnectionManager(string username, string password, string apiUri, int timeoutSeconds)
		{
			// The trailing slash makes relative paths such as "queues" land under /api.
			HttpClient = new HttpClient { BaseAddress = new Uri(apiUri.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
			HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
		}

		public HttpClient HttpClient { get; }

		public void Dispose() => HttpClient.Dispose();
	}
}
