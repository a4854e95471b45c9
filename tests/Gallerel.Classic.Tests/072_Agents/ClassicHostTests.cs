/*
 * Runs a minimal classic agent, TestHost with TestServiceApi, in its own domain to check behaviour
 * shared by classic hosts. The test writes a settings file holding only an environment, creates
 * TestHostRunner in a new domain with a service section for the test service, and starts it.
 * TestHost then checks the settings file, copies its environment into the shared settings and
 * opens the web service host. Requests confirm that IsAlive is open, that Information and Source
 * need the key, and that Source reports the environment, agent type and resource status; finally
 * stops the host even after a failed assertion.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gallerel.Classic.Tests.Service;
using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.Agents
{
    public class ClassicHostTests
    {
        // The host's X-ApiKey until one is set.
        private const string Key = "00000000-0000-0000-0000-000000000000";

        [Fact]
        public void HostAnswersIsAliveAndOnlyGivesInformationAndSourceForTheApiKey()
        {
            var url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
            var folder = ClassicDomain.NewFolder();
            var settingsFile = Path.Combine(folder, "settings.json");
            // Only the environment is set, and Source is expected to report it back.
            File.WriteAllText(settingsFile, "{\"Environment\":\"Test\"}");
            // Mono's service host needs a service behaviour configuration, even an empty one.
            var host = ClassicDomain.Create<TestHostRunner>(folder, settingsFile,
                $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"{typeof(TestServiceApi).FullName}\"><endpoint address=\"{url}\" binding=\"webHttpBinding\" contract=\"Gallerel.Libraries.Contracts.ServiceContracts.IMonitorAgentService\"/></service></services></system.serviceModel>");
            // Runs TestHost.Start inside the other domain through the runner proxy.
            host.Start();
            try
            {
                Assert.Equal("true", Get(url + "IsAlive", null).Body);
                // Both protected operations reject a missing key as well as an unknown one.
                foreach (var operation in new[] { "Information", "Source" })
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, Get(url + operation, null).Status);
                    Assert.Equal(HttpStatusCode.Unauthorized, Get(url + operation, Guid.NewGuid().ToString()).Status);
                }

                var information = Get(url + "Information", Key);
                Assert.Equal(HttpStatusCode.OK, information.Status);
                // Information reports this machine's name, which the host shares because it runs
                // in the same process.
                Assert.Equal(Environment.MachineName, (string)JObject.Parse(information.Body)["Collection"]["Items"][0]["Data"]["Properties"]["MachineName"]);

                var source = JObject.Parse(Get(url + "Source", Key).Body);
                Assert.Equal("Test", (string)source["Environment"]);
                Assert.Equal("TestAgent", (string)source["AgentType"]);
                // The single Warning resource added by TestServiceApi is expected here as status
                // 1.
                Assert.Equal(1, (int)source["Resources"][0]["StatusCode"]);
            }
            finally
            {
                host.Stop();
            }
        }

        private static (HttpStatusCode Status, string Body) Get(string url, string apiKey)
        {
            var request = WebRequest.CreateHttp(url);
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
    }

    /// <summary>
    /// Calls made on this proxy run on the host in the domain that created it.
    /// </summary>
    public class TestHostRunner : MarshalByRefObject
    {
        private TestHost _host;

        public void Start()
        {
            _host = new TestHost();
            _host.Start();
        }

        public void Stop() => _host.Stop();
    }

    /// <summary>
    /// The shape of a classic agent host: settings file, environment, then the web service host.
    /// </summary>
    public class TestHost : MonitorAgentHostServiceBase
    {
        /// <summary>
        /// Passes the agent type name, service type and fresh settings to the base; the name is
        /// what Source reports as AgentType.
        /// </summary>
        public TestHost() : base("TestAgent", typeof(TestServiceApi), new ServiceSettings())
        {
        }

        public override void Init()
        {
            VerifyIfSettingsFileExists("SettingsFile");
            // Only Environment is copied from the settings file into the shared settings.
            _settings.Environment = ServiceApiBase.ReadFromSettingsFileJson<ServiceSettings>().Environment;
            // The API gets the host's version, connection, user and settings, the last two by
            // reference so host and API share them.
            StartWebServiceHost(typeof(TestServiceApi), new TestServiceApi(_version, ref _apiConnection, _currentUser, ref _settings));
        }

        /// <summary>
        /// Exposes the protected OnStart to the runner, with an empty argument list.
        /// </summary>
        public void Start() => OnStart(new string[0]);

        /// <summary>
        /// new hides the base Stop and routes the call to OnStop.
        /// </summary>
        public new void Stop() => OnStop();
    }

    public class TestServiceApi : MonitoringAgentServiceApiBase
    {
        public TestServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(TestServiceApi))
        {
        }

        public override Source Source()
        {
            // A missing or wrong key gets the unauthorized response, which the test expects as
            // 401.
            if (!IsAuthenticated())
                return Source_Unauthorized();

            var source = new Source();
            source.Resources.Add(new Resource { Name = "queue1", StatusCode = ResourceStatusCode.Warning });
            // Source answers with one Warning resource, sent with an ETag through the base helper.
            return Source_Ok_WithEtag(source);
        }

        /// <summary>
        /// The remaining operations are unsupported in this test host and answer Not Implemented.
        /// </summary>
        public override ApiCollection Actions(string filter = "") => Response_NotImplemented();

        public override ApiCollection Configuration() => Response_NotImplemented();

        public override ApiCollection SaveConfiguration(string configuration) => Response_NotImplemented();

        public override ApiCollection ExportConfiguration() => Response_NotImplemented();

        public override ApiCollection ImportConfiguration(string settings) => Response_NotImplemented();
    }
}
