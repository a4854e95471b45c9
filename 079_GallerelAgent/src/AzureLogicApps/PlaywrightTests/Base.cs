/*
 * Base class for Playwright MSTest UI tests of a Gallerel agent that monitors Azure Logic Apps.
 * Once per assembly run it empties the agent's SQL tables, and at the end it saves the settings
 * file with all subscriptions removed. Each test gets a browser context with HTTP basic
 * credentials and a base URL from Values, a trace that is saved on pass or fail, and a console
 * listener that clears noErrors on any browser error. Helpers post to workflow trigger URLs and
 * read back a run id, then drive the log view to search for that run. Other helpers load the JSON
 * settings file, put in the test subscription, event hub and logging setup, and write it back.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Microsoft.Playwright;
using Microsoft.Playwright.MSTest;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests
{
    public class PlaywrightBaseTest : PageTest
    {
        private static bool _isFirstTest = true;
        /// <summary>
        /// Starts true and is set to false by the Page.Console handler from
        /// SetUpConsoleErrorAssertion; tests can check it after their steps to see whether any
        /// browser console error appeared.
        /// </summary>
        protected bool noErrors = true;

        /// <summary>
        /// Runs before each test; tracing must start before any page actions so that TestCleanup
        /// has something to stop and save under this test's name.
        /// </summary>
        [TestInitialize]
        public async Task TestInitialize()
        {
            // You can call this before each test but need to save trace to a separate file for each test
            // So we start it here instead.
            await StartTracing();

            SetUpConsoleErrorAssertion();
        }

        /// <summary>
        /// Playwright calls this when it creates each test's browser context, so every request from
        /// the page carries these basic-auth credentials, and relative URLs resolve against
        /// Values.BaseUrl.
        /// </summary>
        public override BrowserNewContextOptions ContextOptions()
        {
            return new BrowserNewContextOptions
            {
                HttpCredentials = new HttpCredentials
                {

                    Username = Values.Username,
                    Password = Values.Password
                },
                BaseURL = Values.BaseUrl

            };
        }

        /// <summary>
        /// Stops the trace begun in StartTracing and saves it as a zip named after the outcome and
        /// test, e.g. "Failed_MyTest.zip". Only the Passed and Failed outcomes write a file.
        /// </summary>
        [TestCleanup]
        public async Task TestCleanup()
        {
            switch (TestContext.CurrentTestOutcome)
            {
                case UnitTestOutcome.Passed:
                    await Context.Tracing.StopAsync(new()
                    {
                        Path = "Passed_" + TestContext.TestName + ".zip",
                    });
                    break;
                case UnitTestOutcome.Failed:
                    await Context.Tracing.StopAsync(new()
                    {
                        Path = "Failed_" + TestContext.TestName + ".zip",
                    });
                    break;
            }

        }


        /// <summary>
        /// Runs once before any test. It reads the agent's settings file only to get the monitor
        /// database connection string, then empties the run, site, workflow, resource group and
        /// subscription tables so results from earlier runs don't count toward searches.
        /// </summary>
        [AssemblyInitialize]
        public static async Task AssemblyInitialize(TestContext context)
        {
            var deleteQuery = @"TRUNCATE TABLE [Gallerel_Agent_AzureLogicApps].[dbo].[WorkflowRunRecords]
TRUNCATE TABLE [Gallerel_Agent_AzureLogicApps].[dbo].[WorkflowRuns]
DELETE FROM [Gallerel_Agent_AzureLogicApps].[dbo].[WebSites]
DELETE FROM [Gallerel_Agent_AzureLogicApps].[dbo].[Workflows]
DELETE FROM [Gallerel_Agent_AzureLogicApps].[dbo].[ResourceGroups]
DELETE FROM [Gallerel_Agent_AzureLogicApps].[dbo].[Subscriptions]";

            var json = await File.ReadAllTextAsync(Values.SettingsFilePath);

            var settingsModel =
                JsonSerializer.Deserialize<AgentSettingsModel<SettingsModel, LogLevelModel>>(json)!;

            // The null-forgiving operators mean a settings file that deserializes to null, or has
            // no AgentSettings, fails here with an exception before any test runs.
            await using var connection = new SqlConnection(settingsModel!.AgentSettings.MonitorAgentConnectionString);
            connection.Open();
            await using var cmd = new SqlCommand(deleteQuery, connection);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs once after all tests. GetExistingSettingsModel first adds or updates the test
        /// subscription, and Clear then removes every subscription, including that one. The file is
        /// saved with no subscriptions, Debug on and the test logging setup.
        /// </summary>
        [AssemblyCleanup]
        public static async Task AssemblyCleanup()
        {
            var agentSettingsModel = await GetExistingSettingsModel();

            agentSettingsModel.AgentSettings.Subscriptions.Clear();

            await SaveSettingsModel(agentSettingsModel);
        }


        /// <summary>
        /// Starts a browser-side timer that clicks the element matching refreshBtnSelector every 5
        /// seconds while action runs. The finally block clears the timer whether action passes,
        /// times out or throws.
        /// </summary>
        protected async Task WaitForResultAndRefresh(Func<Task> action, string refreshBtnSelector)
        {
            // The selector is placed inside a single-quoted JavaScript string, so it must not
            // contain a single quote. The timer id is kept on window so the later clearInterval
            // call can find it.
            try
            {
                // Schedule page refresh every 5 seconds
                await Page.EvaluateAsync($@"
            window.refreshIntervalId = setInterval(() => {{
                const refreshBtn = document.querySelector('{refreshBtnSelector}');
                if (refreshBtn) refreshBtn.click();
            }}, 5000); // Click every 5 seconds
        ");

                await action();
            }
            finally
            {
                await Page.EvaluateAsync("clearInterval(window.refreshIntervalId)");
            }
        }

        /// <summary>
        /// Posts body to the workflow's trigger URL and returns the run id. An empty or whitespace
        /// body is sent without a JSON content type. With triggerOnly the response header isn't
        /// read; instead, after a 5-second wait, the id comes from the trigger history in the Azure
        /// management API.
        /// </summary>
        protected async Task<string> TriggerRun(string workflowUrl, string body = "", bool triggerOnly = false)
        {
            // A new service provider and client are built for each call; the provider is disposed when the call returns.
            var services = new ServiceCollection();
            services.AddHttpClient();
            using var serviceProvider = services.BuildServiceProvider();
            var httpClientFactory = serviceProvider.GetRequiredService<IHttpClientFactory>();
            var httpClient = httpClientFactory.CreateClient();
            var stringContent = new StringContent(body);
            if (!String.IsNullOrWhiteSpace(body))
            {
                stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            var response = await httpClient.PostAsync(workflowUrl, stringContent);

            if (triggerOnly)
            {
                await Task.Delay(5000);
                return await GetConsumptionTriggerIdFromAzureApi();
            }

            // HttpHeaders.GetValues throws if the response has no x-ms-workflow-run-id header, so
            // a trigger that returns no run id fails the test here.
            return response.Headers.GetValues("x-ms-workflow-run-id").FirstOrDefault();
        }

        /// <summary>
        /// Same as the other overload, but the caller builds the content, including its headers,
        /// and the run id always comes from the response header.
        /// </summary>
        protected async Task<string> TriggerRun(string workflowUrl, StringContent content)
        {
            var services = new ServiceCollection();
            services.AddHttpClient();
            using var serviceProvider = services.BuildServiceProvider();
            var httpClientFactory = serviceProvider.GetRequiredService<IHttpClientFactory>();
            var httpClient = httpClientFactory.CreateClient();
            var response = await httpClient.PostAsync(workflowUrl, content);

            return response.Headers.GetValues("x-ms-workflow-run-id").FirstOrDefault();
        }
        

        /// <summary>
        /// Gets a management-API token for the test service principal, then reads the history of
        /// the fixed trigger When_a_HTTP_request_is_received on the TriggerConsumptionWorkflow
        /// logic app. It returns the name of the first entry, which TriggerRun uses as the run id.
        /// </summary>
        private async Task<string> GetConsumptionTriggerIdFromAzureApi()
        {
            var subscriptionId = Values.SubscriptionId;
            var resourceGroup = Values.ResourceGroupName;
            var logicAppName = "TriggerConsumptionWorkflow";

            var token = await GetToken(Values.TenantId, Values.ClientId, Values.ClientSecret, "https://management.azure.com");

            var url =
                $"https://management.azure.com/subscriptions/{subscriptionId}/resourceGroups/{resourceGroup}/providers/Microsoft.Logic/workflows/{logicAppName}/triggers/When_a_HTTP_request_is_received/histories?api-version=2016-06-01&$top=1";
            using var client = new HttpClient
            {
                DefaultRequestHeaders =
                {
                    Authorization =
                        new AuthenticationHeaderValue("Bearer", token)
                }
            };
            var response = await client.GetAsync(url);
            response.EnsureSuccessStatusCode(); // Throws if the request failed
            var json = await response.Content.ReadAsStringAsync();
            var history = JsonSerializer.Deserialize<TriggerHistory>(json);
            // First() throws if the history's value list is empty, so the null check below only
            // catches a missing history object or a null name.
            var runId = history?.Value.First().Name;

            if (runId == null)
            {
                throw new Exception("No runId found");
            }
            
            return runId;

        }

        /// <summary>
        /// Loads the settings file and makes sure it has the test subscription named
        /// Values.SubscriptionName. If no such subscription exists, one is added, enabled, with a
        /// single enabled event hub. If it exists but its ClientSecret differs from
        /// Values.ClientSecret, its ids and secret are overwritten and the event hub is updated or
        /// added. If the secret already matches, the subscription is left as it is.
        /// </summary>
        protected static async Task<AgentSettingsModel<SettingsModel, LogLevelModel>> GetExistingSettingsModel()
        {
            var json = await File.ReadAllTextAsync(Values.SettingsFilePath);
            var settingsModel = JsonSerializer.Deserialize<AgentSettingsModel<SettingsModel, LogLevelModel>>(json);

            // Debug is always switched on and Logging is always replaced below, whatever the
            // settings file held, so every test run writes the agent's log with Default "Error"
            // and Gallerel at "Debug".
            settingsModel!.AgentSettings.Debug = true;


            var azureSubscription =
                settingsModel.AgentSettings.Subscriptions.FirstOrDefault(s => s.Name == Values.SubscriptionName);
            if (azureSubscription != null)
            {
                if (azureSubscription.ClientSecret != Values.ClientSecret)
                {
                    azureSubscription.SubscriptionId = Values.SubscriptionId;
                    azureSubscription.TenantId = Values.TenantId;
                    azureSubscription.ClientId = Values.ClientId;
                    azureSubscription.ClientSecret = Values.ClientSecret;

                    // Event hubs are matched by name, so a hub named Values.EventhubName is
                    // updated in place and re-enabled instead of being added twice.
                    var eventHubSettings =
                        azureSubscription.EventHubs.FirstOrDefault(e => e.EventHubName == Values.EventhubName);
                    if (eventHubSettings != null)
                    {
                        eventHubSettings.Enabled = true;
                        eventHubSettings.EventHubConnectionString = Values.EventhubConnectionstring;
                        eventHubSettings.StorageConnectionString = Values.StorageConnectionstring;
                        eventHubSettings.StorageContainerName = Values.StorageContainerName;
                    }
                    else
                    {
                        azureSubscription.EventHubs.Add(new EventHubSettings
                        {
                            Enabled = true,
                            EventHubName = Values.EventhubName,
                            EventHubConnectionString = Values.EventhubConnectionstring,
                            StorageConnectionString = Values.StorageConnectionstring,
                            StorageContainerName = Values.StorageContainerName
                        });
                    }
                }
            }
            else
            {
                settingsModel.AgentSettings.Subscriptions.Add(new Models.Settings.Subscription.SubscriptionSettings
                {
                    Enabled = true,
                    Name = Values.SubscriptionName,
                    SubscriptionId = Values.SubscriptionId,
                    TenantId = Values.TenantId,
                    ClientId = Values.ClientId,
                    ClientSecret = Values.ClientSecret,
                    EventHubs = new List<EventHubSettings>()
                    {
                        new EventHubSettings
                        {
                            Enabled = true,
                            EventHubName = Values.EventhubName,
                            EventHubConnectionString = Values.EventhubConnectionstring,
                            StorageConnectionString = Values.StorageConnectionstring,
                            StorageContainerName = Values.StorageContainerName
                        }
                    }
                });
            }


            // Replaces any existing Logging section. Agent output goes to a rolling JSON file at
            // Values.DiagnosticsFilePath, capped at 52428800 bytes (50 MiB) per file with at most
            // 5 files kept, and also to the console.
            settingsModel.Logging = new Logging<LogLevelModel>()
            {
                LogLevel = new LogLevelModel()
                {
                    MinimumLevel = new Minimumlevel()
                    {
                        Default = "Error",
                        Override = new Override()
                        {
                            Gallerel = "Debug"
                        }
                    },
                    Enrich = ["FromLogContext", "WithThreadId"],
                    WriteTo =
                    [
                        new Writeto
                        {
                            Name = "File",
                            Args = new FileArgs
                            {
                                path = Values.DiagnosticsFilePath,
                                formatter = "Gallerel.Agent.Core.Logging.Serilog.CustomLogJsonFormatter, Gallerel.Agent.Core",
                                retainedFileCountLimit = 5,
                                fileSizeLimitBytes = 52428800,
                                rollOnFileSizeLimit = true
                            }
                        },
                        new Writeto
                        {
                            Name = "Console",
                            Args = new ConsoleArgs
                            {
                                theme =
                                    "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console",
                                outputTemplate =
                                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"
                            }
                        }
                    ]
                }
            };

            return settingsModel;
        }

        protected static async Task SaveSettingsModel(AgentSettingsModel<SettingsModel, LogLevelModel> agentSettingsModel)
        {
            var settings = new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            var serializeObject = JsonSerializer.Serialize(agentSettingsModel, settings);
            await File.WriteAllTextAsync(Values.SettingsFilePath, serializeObject);
        }

        /// <summary>
        /// Triggers the workflow, then searches the Admin log view by the returned run id. The
        /// search button is clicked every 5 seconds until the result shows exactly "N events
        /// found", for example "3 events found", or until 960 * 1000 ms (16 minutes) pass.
        /// </summary>
        protected async Task WaitForLogsToArriveInGallerel(int expectedNumberOfLogEvents, string workflowUrl)
        {
            var workflowRunId = await TriggerRun(workflowUrl);

            await GoToLogView("Admin view");


            // Nth(1) is zero-based, so this opens the second "Select Field" span in the clauses
            // table, whose field is then set to Application interchange id.
            await Page.Locator("[id=\"_ClausesTable\"] span").Filter(new() { HasText = "Select Field" })
                .Nth(1).ClickAsync();
            await Page.GetByRole(AriaRole.Searchbox, new() { Name = "Select box" }).FillAsync("Application interchange id");
            await Page.GetByRole(AriaRole.Searchbox, new() { Name = "Select box" }).PressAsync("Enter");
            await Page.GetByRole(AriaRole.Row, new() { Name = "Insert a new search clause" }).GetByRole(AriaRole.Textbox).FillAsync(workflowRunId);
            await Page.Locator("#flowSearchBtn").ClickAsync();

            await WaitForResultAndRefresh(async () =>
            {
                await Expect(Page.Locator("#search-result")).ToContainTextAsync($"{expectedNumberOfLogEvents} events found", new()
                {
                    Timeout = 960 * 1000
                });
            }, "#flowSearchBtn");
        }

        /// <summary>
        /// Opens the Action menu in the first live tab and clicks the action whose text exactly
        /// matches remoteActionName.
        /// </summary>
        protected async Task ExecuteRemoteAction(string remoteActionName)
        {
            await Page.Locator("#liveTab_1").GetByText("Action", new() { Exact = true }).ClickAsync();
            await Page.GetByText(remoteActionName, new() { Exact = true }).ClickAsync();
        }

        protected async Task FilterResourcesByName(string filter)
        {
            await Page.GetByPlaceholder("Filter the result").FillAsync(filter);
        }

        /// <summary>
        /// Opens the category dropdown, types the name into its search box and presses Enter to
        /// pick the first match.
        /// </summary>
        protected async Task SelectCategory(string name)
        {
            await Page.GetByText("Select a Category").ClickAsync();
            await Page.GetByRole(AriaRole.Searchbox, new() { Name = "Select box" }).FillAsync(name);
            await Page.GetByRole(AriaRole.Searchbox, new() { Name = "Select box" }).PressAsync("Enter");
        }

        /// <summary>
        /// Always starts from the base URL, so it works from any page, then follows the Monitor
        /// menu to the named view.
        /// </summary>
        protected async Task GoToMonitorView(string name)
        {
            await Page.GotoAsync(Values.BaseUrl);
            await Page.GetByRole(AriaRole.Link, new() { Name = "Monitor", Exact = true }).ClickAsync();
            await Page.GetByRole(AriaRole.Link, new() { Name = name }).ClickAsync();
        }

        /// <summary>
        /// Same route as GoToMonitorView but through the Log menu; WaitForLogsToArriveInGallerel
        /// uses it with "Admin view".
        /// </summary>
        protected async Task GoToLogView(string name)
        {
            await Page.GotoAsync(Values.BaseUrl);
            await Page.GetByRole(AriaRole.Link, new() { Name = "Log", Exact = true }).ClickAsync();
            await Page.GetByRole(AriaRole.Link, new() { Name = name }).ClickAsync();
        }

        protected async Task<string> GetToken(string tenantId, string clientId, string clientSecret, string resourceId)
        {
            var authority = $"https://login.microsoftonline.com/{tenantId}";

            var app = ConfidentialClientApplicationBuilder.Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(authority)
                .Build();

            var result = await app.AcquireTokenForClient(new[] { $"{resourceId}/.default" }).ExecuteAsync().ConfigureAwait(false);

            return result.AccessToken;
        }

        /// <summary>
        /// Records screenshots, DOM snapshots and source files into the context's trace, titled
        /// with the test name.
        /// </summary>
        private async Task StartTracing()
        {
            await Context.Tracing.StartAsync(new()
            {
                Title = TestContext.TestName,
                Screenshots = true,
                Snapshots = true,
                Sources = true,
            });
        }

        /// <summary>
        /// Subscribes to the page's console events for the life of the test's page.
        /// </summary>
        private void SetUpConsoleErrorAssertion()
        {
            Page.Console += async (_, e) =>
            {
                if (e.Type == "error")
                {
                    // Any console error marks the test through noErrors; other messages only have
                    // their arguments printed, and their JSON conversion is awaited inside an
                    // async event handler, where a failure to read them is caught and skipped.
                    noErrors = false;
                }
                else
                {
                    try
                    {
                        foreach (var arg in e.Args)
                        {
                            Console.WriteLine(await arg.JsonValueAsync<object>());
                        }
                    }
                    catch (PlaywrightException)
                    {
                    }
                }
            };
        }
    }

    /// <summary>
    /// Maps the management API's trigger history response; only the "value" array is read.
    /// </summary>
    public class TriggerHistory
    {
        [JsonPropertyName("value")]
        public List<Value> Value { get; set; }
    }

    /// <summary>
    /// One trigger history entry. GetConsumptionTriggerIdFromAzureApi returns its Name as the run
    /// id, while Id and Type are deserialized but not used there.
    /// </summary>
    public class Value
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }
    }
}
