/*
 * Exercises the Dynamics CRM monitoring host end to end. Each test writes a version 1.0 settings
 * file, starts the host through HostRunner in an AppDomain built by ClassicDomain, and talks to
 * its web endpoint over HTTP. The first test points the host at a SqlServerPort whose database
 * hangs up, then checks the settings upgrade, the API-key gate and the error answers. The second
 * puts OrganizationService where CRM would be and a TdsResponder that returns one instance row,
 * then polls both until the host's background work has reached them. runner.Stop sits in finally
 * so a failed assertion still stops the host before the using blocks dispose the fakes.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Gallerel.Classic.Tests.DataPower;
using Gallerel.Classic.Tests.Service;
using Gallerel.MonitoringAgent.DynamicsCRMHost;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.DynamicsCRM
{
    /// <summary>
    /// Stands where Dynamics CRM would be: the SDK's organization service contract over SOAP on a
    /// loopback port; it keeps the name of every request and query it gets and answers the
    /// version and licence messages, with no records for the queries.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class OrganizationService : IOrganizationService, IDisposable
    {
        /// <summary>
        /// WCF calls this single instance from several threads at once (ConcurrencyMode.Multiple),
        /// hence a concurrent queue. Received reads it, and the second test prints it as the
        /// assertion message.
        /// </summary>
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        private readonly ServiceHost _host;

        public OrganizationService()
        {
            // Tests hand only this base Url to the host as OrganizationUri. The listening address
            // below adds the organization service path to it.
            Url = $"http://127.0.0.1:{TestPorts.FreePort()}";
            _host = new ServiceHost(this, new Uri(Url + "/XRMServices/2011/Organization.svc/web"));
            // An empty relative address makes the endpoint listen at the base address given to
            // ServiceHost. BasicHttpBinding carries plain SOAP over HTTP.
            _host.AddServiceEndpoint(typeof(IOrganizationService), new BasicHttpBinding(), "");
            // Opened on a thread of its own: under Mono, opening this host leaves an ambient transaction on the opening
            // thread, completed when the host closes, which on a test pool thread fails later tests' database
            // connections ("The current TransactionScope is already complete").
            Exception error = null;
            // Any exception from Open is captured here and rethrown on the calling thread after
            // Join, so a failed open fails the constructor instead of ending the other thread
            // unnoticed.
            var opening = new Thread(() =>
            {
                try { _host.Open(); }
                catch (Exception ex) { error = ex; }
            });
            opening.Start();
            opening.Join();
            if (error != null)
                throw error;
        }

        public string Url { get; }

        /// <summary>
        /// Every request gets the same four results, whatever its name, so version and licence
        /// requests all read their values from this one response. The request name is only recorded
        /// and echoed back.
        /// </summary>
        public OrganizationResponse Execute(OrganizationRequest request)
        {
            Calls.Enqueue(request.RequestName);
            var response = new OrganizationResponse { ResponseName = request.RequestName };
            // These version and licence-type values are what the second test expects the host to
            // pass on to DynamicsInstances_UpdateVersion and DynamicsInstances_UpdateLicense.
            response.Results["Version"] = "9.1.0.45";
            response.Results["licenseType"] = "CB96BDD5-5F74-4EA5-8323-9D7E20079002";
            response.Results["AvailableCount"] = 100;
            response.Results["GrantedLicenseCount"] = 95;
            return response;
        }

        /// <summary>
        /// Only the queried entity name is recorded, prefixed with "query ". The cast means any
        /// query that is not a QueryExpression throws InvalidCastException. The empty collection
        /// makes every query read as having no records.
        /// </summary>
        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            Calls.Enqueue("query " + ((QueryExpression)query).EntityName);
            return new EntityCollection();
        }

        /// <summary>
        /// These operations are never answered; a call to any of them throws NotSupportedException.
        /// </summary>
        public Guid Create(Entity entity) => throw new NotSupportedException();
        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => throw new NotSupportedException();
        public void Update(Entity entity) => throw new NotSupportedException();
        public void Delete(string entityName, Guid id) => throw new NotSupportedException();
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) => throw new NotSupportedException();

        /// <summary>
        /// Polls every 100 ms for at most 600 rounds, about 60 s, until every given name is in
        /// Calls. Order, repeats and extra calls don't matter. The check after the loop gives the
        /// result, so a call that lands during the last sleep still counts.
        /// </summary>
        public bool Received(params string[] calls)
        {
            for (var i = 0; i < 600 && !calls.All(Calls.Contains); i++)
                Thread.Sleep(100);
            return calls.All(Calls.Contains);
        }

        public void Dispose() => _host.Close();
    }

    public class DynamicsCRMHostTests
    {
        /// <summary>
        /// Sent in the X-ApiKey header; the tests expect no header, or a random GUID, to be refused
        /// with 401.
        /// </summary>
        private const string Key = "00000000-0000-0000-0000-000000000000";

        [Fact]
        public void HostAnswersWithTheApiKeyAndReportsTheAgentDatabase()
        {
            using (var sql = new SqlServerPort())
            {
                // No CRM service runs in this test; this organization URI only fills the setting.
                var (runner, url, settingsFile) = StartHost(sql.ConnectionString, "http://127.0.0.1:9");
                try
                {
                    // Init brought the settings from 1.0 up to 1.5 and wrote them back.
                    var settings = JObject.Parse(File.ReadAllText(settingsFile));
                    Assert.Equal("1.5", (string)settings["Version"]);
                    // The settings were written with HistoryTimeSpan "60.00:00:00", so reading
                    // "14.00:00:00" back shows the upgrade replaced the value rather than keeping
                    // it.
                    Assert.Equal("14.00:00:00", (string)settings["DynamicCRMOnlines"][0]["InactiveUserOptions"]["HistoryTimeSpan"]);

                    // IsAlive answers without a key, while Source without a key and InactiveUsers
                    // with an unknown key both get 401.
                    Assert.Equal("true", Call(url + "IsAlive", null).Body);
                    Assert.Equal(HttpStatusCode.Unauthorized, Call(url + "Source", null).Status);
                    Assert.Equal(HttpStatusCode.Unauthorized, Call(url + "InactiveUsers?resourceName=User%20access&categoryName=Audit&applicationName=crm&page=1", Guid.NewGuid().ToString()).Status);

                    // The instance's row is read from the agent's database, which hangs up.
                    var resource = JObject.Parse(Call(url + "Source", Key).Body)["Resources"].Single();
                    Assert.Equal("crm", (string)resource["Name"]);
                    // StatusCode 2 together with the database error text. The connection count
                    // then proves the host really tried the database rather than skipping it.
                    Assert.Equal(2, (int)resource["StatusCode"]);
                    Assert.Contains("Could not read the instance from the Monitor Agent database", (string)resource["LogText"]);
                    Assert.True(sql.Connections > 0);

                    Assert.Equal("InactiveUsers", (string)JObject.Parse(Call(url + "Actions?filter=Audit", Key).Body)["Collection"]["Items"][0]["Data"]["Name"]);
                    // A wrong category comes back as an error titled "Bad Category" inside the
                    // JSON body, not as an HTTP failure status.
                    Assert.Equal("Bad Category", (string)JObject.Parse(Call(url + "WorkflowHistory?resourceName=w&categoryName=Audit&applicationName=crm&page=1", Key).Body)["Collection"]["Error"]["Title"]);
                    // With a valid key the request gets through, but the first item carries a
                    // failure message instead of user rows.
                    var failed = JObject.Parse(Call(url + "InactiveUsers?resourceName=User%20access&categoryName=Audit&applicationName=crm&page=1", Key).Body)["Collection"]["Items"][0]["Data"];
                    Assert.StartsWith("Failed to show the inactive users of 'User access'.", (string)failed["Message"]);
                }
                finally
                {
                    // Stopped in finally so the host's endpoint and background work end even when
                    // an assertion above fails.
                    runner.Stop();
                }
            }
        }

        /// <summary>
        /// With the instance's row in the agent's database, its request work item reads the
        /// version, the licences, the users with their logins, the workflows, the solutions and
        /// the system jobs from CRM, and writes what it got to the database.
        /// </summary>
        [Fact]
        public void RequestWorkItemReadsCrmAndWritesTheAgentDatabase()
        {
            // A fixed id, so the row that the TdsResponder returns for DynamicsInstances_Select
            // has a known DynamicsInstanceId.
            var instanceId = Guid.Parse("0b0e4a45-0000-4000-8000-000000000045");
            using (var crm = new OrganizationService())
            using (var sql = new TdsResponder("DynamicsInstances_Select", "DynamicsInstanceId", instanceId))
            {
                var (runner, _, _) = StartHost(sql.ConnectionString, crm.Url);
                try
                {
                    // The host works in the background after Init, so Received waits for each
                    // name. The message lists every call that did arrive, to show which step is
                    // missing.
                    Assert.True(crm.Received("WhoAmI", "RetrieveVersion", "RetrieveDeploymentLicenseType", "RetrieveLicenseInfo",
                        "query systemuser", "query audit", "query workflow", "query solution", "query asyncoperation"), string.Join(", ", crm.Calls));
                    // The host looks the instance up by the same URI it was configured with.
                    Assert.True(sql.Received("DynamicsInstances_SelectByUri", crm.Url));
                    Assert.True(sql.Received("DynamicsInstances_UpdateVersion", "9.1.0.45"));
                    Assert.True(sql.Received("DynamicsInstances_UpdateLicense", "CB96BDD5-5F74-4EA5-8323-9D7E20079002"));
                    Assert.True(sql.Received("SystemUsers_SelectAll"));
                    Assert.True(sql.Received("Workflows_SelectAll"));
                    Assert.True(sql.Received("WorkflowHistory_SelectLastModifiedOn"));
                    Assert.True(sql.Received("DynamicsInstances_SelectById"));
                }
                finally
                {
                    runner.Stop();
                }
            }
        }

        /// <summary>
        /// The service host (104) in its own AppDomain on a free port, with one instance in a
        /// settings file of version 1.0.
        /// </summary>
        private static (HostRunner Runner, string Url, string SettingsFile) StartHost(string connectionString, string organizationUri)
        {
            var url = $"http://127.0.0.1:{TestPorts.FreePort()}/";
            var folder = ClassicDomain.NewFolder();
            var settingsFile = Path.Combine(folder, "settings.json");
            // Version "1.0" is the starting point that Init upgrades, as the first test checks.
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(new
            {
                Environment = "Test",
                Version = "1.0",
                CultureInfo = "en-US",
                MonitorAgentConnectionString = connectionString,
                DynamicCRMOnlines = new[]
                {
                    new
                    {
                        Name = "crm", OrganizationUri = organizationUri, Username = "crm", Password = "crm",
                        LicenseUsage = new { EvaluationType = 2, WarningLimit = 80, ErrorLimit = 90 },
                        WorkflowOptions = new { Enabled = true, HistoryTimeSpan = "30.00:00:00" },
                        InactiveUserOptions = new { Enabled = true, WarningTimeSpan = "14.00:00:00", ErrorTimeSpan = "30.00:00:00", HistoryTimeSpan = "60.00:00:00" }
                    }
                }
            }));

            // The last argument is the serviceModel configuration for the new domain. It exposes
            // the host's ServiceApi at url over webHttpBinding, and the empty behavior element
            // gives the service a default behaviour.
            var runner = ClassicDomain.Create<HostRunner>(folder, settingsFile,
                $"<system.serviceModel><behaviors><serviceBehaviors><behavior/></serviceBehaviors></behaviors><services><service name=\"Gallerel.MonitoringAgent.DynamicsCRM.ServiceApi\"><endpoint address=\"{url}\" binding=\"webHttpBinding\" contract=\"Gallerel.MonitoringAgent.DynamicsCRM.Contracts.IDynamicsCRMContract\"/></service></services></system.serviceModel>");
            // HostRunner is a MarshalByRefObject, so runner is a proxy and Start runs Init inside
            // the other domain.
            runner.Start();
            return (runner, url, settingsFile);
        }

        /// <summary>
        /// Sends a GET with an optional X-ApiKey header and waits up to 150000 ms. Error statuses
        /// arrive as a WebException whose Response is read like a success, so callers get status
        /// and body either way. Failures with no response, such as a timeout, propagate.
        /// </summary>
        private static (HttpStatusCode Status, string Body) Call(string url, string apiKey)
        {
            var request = WebRequest.CreateHttp(url);
            request.Timeout = 150000;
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

        /// <summary>
        /// Created in the host's AppDomain and driven from here through a proxy. Calling Stop
        /// before Start throws, because _host is still null.
        /// </summary>
        public class HostRunner : MarshalByRefObject
        {
            private DynamicsCRMHost _host;

            public void Start()
            {
                _host = new DynamicsCRMHost();
                _host.Init();
            }

            public void Stop() => _host.Stop();
        }
    }
}
