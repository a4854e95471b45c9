/*
 * Checks that ServiceApiBase reads and writes the settings file named by the domain's SettingsFile
 * appSetting. SettingsAgent runs inside a domain made by ClassicDomain.Create, so its static calls
 * find this test's file. Each step reads the whole model, changes one field and writes the whole
 * model back, so fields it leaves alone, such as Queues, keep their values across both steps.
 */
using System;
using System.IO;
using Gallerel.Libraries.Service;
using Newtonsoft.Json.Linq;

namespace Gallerel.Classic.Tests.Service
{
    public class SettingsFileTests
    {
        [Fact]
        public void SettingsAreUpgradedAndEnvironmentIsRewrittenInTheFile()
        {
            var folder = ClassicDomain.NewFolder();
            var file = Path.Combine(folder, "settings.json");
            // Starts at Version 1 with Environment Dev, so each later step has a visible change to
            // make.
            File.WriteAllText(file, "{\"Version\":1,\"Environment\":\"Dev\",\"Queues\":[\"q1\"]}");
            // Agent is a proxy; its methods run in the new domain.
            var agent = ClassicDomain.Create<SettingsAgent>(folder, file);

            agent.UpgradeToLatest();
            var upgraded = JObject.Parse(File.ReadAllText(file));
            Assert.Equal(2, (int)upgraded["Version"]);
            Assert.Equal("q1", (string)upgraded["Queues"][0]);

            // The argument keeps its quotes, as the console passes it.
            agent.SetEnvironment("\"Prod\"");
            Assert.Equal("Prod", (string)JObject.Parse(File.ReadAllText(file))["Environment"]);
            // Version is still 2, which shows the second read started from the upgraded file.
            Assert.Equal(2, (int)JObject.Parse(File.ReadAllText(file))["Version"]);
        }
    }

    public class SettingsModel
    {
        public int Version { get; set; }
        public string Environment { get; set; }
        public string[] Queues { get; set; }
    }

    /// <summary>
    /// A classic host's settings steps: Init reads, upgrades and writes back; the console's
    /// /setenvironment= reads, sets the label and writes back.
    /// </summary>
    public class SettingsAgent : MarshalByRefObject
    {
        public void UpgradeToLatest()
        {
            var model = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            model.Version = 2;
            ServiceApiBase.WriteToSettingsFileJson(model);
        }

        public void SetEnvironment(string argument)
        {
            var model = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            // Removes every double quote, so "Prod" with its quotes becomes Prod.
            model.Environment = argument.Replace("\"", "");
            ServiceApiBase.WriteToSettingsFileJson(model);
        }
    }
}
