using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gallerel.Classic.Tests.Service;
using Gallerel.Agent.Azure.WorkerItems;
using Gallerel.Agent.AzureHost;
using Gallerel.Libraries.Service.WorkItems;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.AzureAgent
{
    /// <summary>
    /// The classic Azure agent's service host (087 over 036/Classic) in its own AppDomain, against a
    /// loopback listener that answers as the Azure sign-in and management API.
    /// </summary>
    public class AzureHostTests : IDisposable
    {
        private const string Key = "00000000-0000-0000-0000-000000000000";
        private const string Sub = "11111111-2222-3333-4444-555555555555";
        private const string Group = "/subscriptions/" + Sub + "/resourceGroups/integration-rg";

        private readonly FakeAzure _azure = new FakeAzure();

        private string Settings() =>
            $"{{\"Environment\":\"Test\",\"Version\":\"2.0\",\"CultureInfo\":\"en-US\",\"Subscriptions\":[{{\"DisplayName\":\"Integration\",\"SubscriptionId\":\"{Sub}\",\"TenantId\":\"contoso\"," +
            $"\"ClientId\":\"monitor\",\"ClientSecret\":\"secret\",\"ManagementEndpoint\":\"{_azure.Url}\",\"AuthorityHost\":\"{_azure.Url}\",\"ResourceGroups\":[{{\"Name\":\"integration-rg\"}}]}}]}}";

        [Fact]
        public void HostAnswersIsAliveAndTheRestOnlyWithTheApiKey()
        {
            using (var agent = new Agent(Settings()))
            {
                Assert.Equal("true", agent.Call("IsAlive", null).Body);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Source", null).Status);
                Assert.Equal(HttpStatusCode.Unauthorized, agent.Call("Information", Guid.NewGuid().ToString()).Status);
                Assert.Equal(HttpStatusCode.OK, agent.Call("Information", Key).Status);
            }
        }

        [Fact]
        public void SourceShowsTheDataFactoryReadFromAzureWithoutPipelines()
        {
            using (var agent = new Agent(Settings()))
            {
                // The work items run every 300 s; the first run is asked for as the service does.
                agent.RunNow(nameof(AzureResourceMonitorWorkItem));
                var answer = agent.Call("Source", Key);
                Assert.Equal(HttpStatusCode.OK, answer.Status);
                var factory = JObject.Parse(answer.Body)["Resources"].Single(r => (string)r["Name"] == "df-036");

                Assert.Equal(23, (int)factory["CategoryId"]);
                Assert.Equal(1, (int)factory["StatusCode"]);
                Assert.StartsWith("Bad Configuration - Not operational", (string)factory["LogText"]);
                Assert.Contains(_azure.Requests, r => r.StartsWith($"GET /subscriptions/{Sub}/providers/Microsoft.DataFactory/factories") && r.EndsWith("Bearer tok-036"));
                Assert.Contains(_azure.Requests, r => r == "POST /contoso/oauth2/v2.0/token client_id=monitor&client_secret=secret");
            }
        }

        public void Dispose() => _azure.Dispose();

        /// <summary>
        /// Answers the token request, the subscription's resource group and one data factory
        /// without pipelines; any other GET gets an empty list. Requests holds "METHOD path?query
        /// credential" (the token request with its client).
        /// </summary>
        private sealed class FakeAzure : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();

            public FakeAzure()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            public string[] Requests => _requests.ToArray();

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch { return; }

                    var request = context.Request;
                    string body;
                    using (var reader = new StreamReader(request.InputStream))
                        body = reader.ReadToEnd();

                    var path = request.Url.AbsolutePath;
                    if (path.EndsWith("/oauth2/v2.0/token"))
                    {
                        _requests.Enqueue($"{request.HttpMethod} {path} {string.Join("&", body.Split('&').Where(p => p.StartsWith("client_")))}");
                        Reply(context, 200, "{\"token_type\":\"Bearer\",\"access_token\":\"tok-036\",\"expires_in\":3600}");
                        continue;
                    }

                    _requests.Enqueue($"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["Authorization"]}".TrimEnd());
                    if (path.EndsWith("/resourcegroups", StringComparison.OrdinalIgnoreCase))
                        Reply(context, 200, "{\"value\":[{\"id\":\"" + Group + "\",\"name\":\"integration-rg\",\"location\":\"westeurope\"}]}");
                    else if (path.EndsWith("/Microsoft.DataFactory/factories", StringComparison.OrdinalIgnoreCase))
                        Reply(context, 200, "{\"value\":[{\"id\":\"" + Group + "/providers/Microsoft.DataFactory/factories/df-036\",\"name\":\"df-036\",\"location\":\"westeurope\",\"properties\":{\"provisioningState\":\"Succeeded\"}}]}");
                    else if (path == "/subscriptions" || path == "/subscriptions/")
                        Reply(context, 200, "{\"value\":[{\"id\":\"/subscriptions/" + Sub + "\",\"subscriptionId\":\"" + Sub + "\",\"displayName\":\"Integration\",\"state\":\"Enabled\"}]}");
                    else
                        Reply(context, request.HttpMethod == "GET" ? 200 : 404, request.HttpMethod == "GET" ? "{\"value\":[]}" : "{}");
                }
            }

            private static void Reply(HttpListenerContext context, int status, string body)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose() => _listener.Close();
        }

        private sealed class Agent : IDisposable
        {
            private readonly HostRunner _runner;
            private readonly string _url;

            public Agent(string settings)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                var folder = ClassicDomain.NewFolder();
                var settingsFile = Path.Combine(folder, "settings.json");
                File.WriteAllText(settingsFile, settings);
                _runner = ClassicDomain.Create<HostRunner>(folder, settingsFile,
                    $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.Agent.Azure.ServiceApi\"><endpoint address=\"{_url}\" binding=\"webHttpBinding\" contract=\"Gallerel.Agent.Azure.Contracts.IAzureContract\"/></service></services></system.serviceModel>");
                _runner.Start();
            }

            public void RunNow(string workItem) => Assert.True(_runner.RunNow(workItem));

            public (HttpStatusCode Status, string Body) Call(string path, string apiKey)
            {
                var request = WebRequest.CreateHttp(_url + path);
                request.Timeout = 60000;
                if (apiKey != null)
                    request.Headers.Add("X-ApiKey", apiKey);

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }

                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return (response.StatusCode, reader.ReadToEnd());
            }

            public void Dispose() => _runner.Stop();
        }

        public class HostRunner : MarshalByRefObject
        {
            private AzureHost _host;

            public void Start()
            {
                _host = new AzureHost();
                _host.Init();
            }

            public bool RunNow(string workItem)
            {
                var item = WorkItemController.Instance.GetWorkItems().Single(w => w.GetType().Name == workItem);
                item.RunNow();
                return item.CompletedRun.WaitOne(TimeSpan.FromSeconds(60));
            }

            public void Stop() => _host.Stop();
        }
    }
}
