/*
 * Builds and writes the two README files that describe a started agent. WriteSourceInformation
 * gathers the settings, version and endpoint connections into one SourceInformationModel. It
 * renders that model once as padded plain text and once through an embedded HTML template, then
 * writes both into the base directory, replacing any earlier copies. Each published connection
 * becomes a numbered block with its URI, its key and a JSON quick-add string made from the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Gallerel.Libraries.Agents.Models;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.Libraries.Agents.Helpers
{
    class SourceInformationHelper
    {
        internal static void WriteSourceInformation(
            IServiceSettings _settings,
            string _version,
            List<ApiConnection> _apiConnections)
        {
            // BaseDirectory ends with a separator on some hosts and not under mono-service, so a file
            // name is joined to it as a path and GetDirectoryName returns the folder itself.
            string path = Path.GetDirectoryName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "README.txt"));
            // The model is built once and fed to both renderers, so the text file and the HTML
            // file show the same timestamp and the same connections.
            SourceInformationModel sim = GenerateModel(
                _settings,
                _version,
                _apiConnections,
                path);

            string textFileContent = GenerateTextFileContent(sim);
            // File.WriteAllText replaces any README from an earlier start, and a write failure
            // throws out to the caller, which in StartWebServiceHost happens before the host is
            // opened.
            WriteToFile(Path.Combine(path, "README.txt"), textFileContent);

            string htmlFileContent = GenerateHtmlFileContent(sim);
            WriteToFile(Path.Combine(path, "README.html"), htmlFileContent);
        }

        internal static SourceInformationModel GenerateModel(
            IServiceSettings _settings,
            string _version,
            List<ApiConnection> _apiConnections,
            string _path)
        {
            // LastStarted is local time in the current culture's default format, taken when the
            // model is built.
            SourceInformationModel sim = new SourceInformationModel
                                         {
                                             AgentType = _settings.ServiceName,
                                             MachineName = Environment.MachineName,
                                             LastStarted = DateTime.Now.ToString(),
                                             Folder = _path,
                                             Environment = _settings.Environment,
                                             DebugFlag = _settings.EnableDebugOutput,
                                             Version = _version.ToString()
                                         };

            // Every connection gets the same Name and a fixed PollingInterval of 60, and
            // Description is left null, so it shows as null in the quick-add JSON.
            foreach (var ac in _apiConnections)
            {
                SourceInformationConnection sic = new SourceInformationConnection
                                                  {
                                                      Name = _settings.ServiceName + " on " +
                                                             Environment.MachineName,
                                                      PollingInterval = 60,
                                                      Uri = ac.Uri,
                                                      XApiKey = ac.XApiKey
                                                  };
                sim.Connections.Add(sic);
            }

            return sim;
        }

        internal static void WriteToFile(string filePath, string content)
        {
            File.WriteAllText(filePath, content);
        }

        internal static string GenerateHtmlFileContent(SourceInformationModel sim)
        {
            // The template is read from a resource embedded in this helper's own assembly, so the
            // .cshtml file must be compiled in as an embedded resource under exactly this name.
            string content =
                EmbeddedResources.GetString(
                    string.Format(
                        "Gallerel.Libraries.Agents.Templates.SourceInformationTemplate.cshtml",
                        new object[] { }),
                    Assembly.GetAssembly(typeof(SourceInformationHelper)));

            int connectionNumber = 1;
            StringBuilder connectionSection = new StringBuilder();
            // Each placeholder is matched case-insensitively and replaced wherever it occurs, and
            // a null model value becomes an empty string, so no placeholder text is left for that
            // field.
            content = Regex.Replace(
                content,
                "{{AgentType}}",
                sim.AgentType ?? string.Empty,
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            content = Regex.Replace(
                content,
                "{{MachineName}}",
                sim.MachineName ?? string.Empty,
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            content = Regex.Replace(
                content,
                "{{LastStarted}}",
                sim.LastStarted ?? string.Empty,
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            content = Regex.Replace(
                content,
                "{{Folder}}",
                sim.Folder ?? string.Empty,
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            content = Regex.Replace(
                content,
                "{{Environment}}",
                sim.Environment ?? string.Empty,
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            content = Regex.Replace(
                content,
                "{{Version}}",
                sim.Version ?? string.Empty,
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Connections are numbered from 1 in list order, so two endpoints give 'Connection #1'
            // and then 'Connection #2', each a table of quick-add JSON, URI and key.
            foreach (var sic in sim.Connections)
            {
                string quickAdd = sic.GenerateQuickAdd();
                connectionSection.AppendLine(string.Format(
                                                 "<h3>Connection #{0}</h3>\r\n    <table>\r\n        <tr>\r\n            <td>Quick Add</td>\r\n            <td><pre><code>{1}</code></pre></td>\r\n        </tr>\r\n        <tr>\r\n            <td>Service URI</td>\r\n            <td>{2}</td>\r\n        </tr>\r\n        <tr>\r\n            <td>Authentication Key</td>\r\n            <td>{3}</td>\r\n        </tr>\r\n    </table>",
                                                 connectionNumber,
                                                 quickAdd,
                                                 sic.Uri,
                                                 sic.XApiKey)
                );

                connectionNumber++;
            }

            // With no connections, the placeholder is replaced by an empty string.
            content = Regex.Replace(content, "{{%Connections%}}", connectionSection.ToString(),
                                    RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // DebugFlag is shown as a disabled checkbox that is checked when the flag is true,
            // followed by the text True or False.
            string debugFlagIfChecked = sim.DebugFlag ? "checked" : string.Empty;
            content = Regex.Replace(content, "{{%DebugFlag%}}",
                                    $"<input type=\"checkbox\" {debugFlagIfChecked} disabled> {sim.DebugFlag}",
                                    RegexOptions.Multiline | RegexOptions.IgnoreCase);

            return content;
        }

        /// <summary>
        /// The resource name is the two parts joined by a dot, so ns 'A.B' and res 'c.txt' give
        /// 'A.B.c.txt'; a name that is not found yields a null stream, which the StreamReader
        /// constructor rejects with ArgumentNullException.
        /// </summary>
        internal static string GetEmbeddedResource(string ns, string res)
        {
            using (var stream =
                   Assembly.GetExecutingAssembly().GetManifestResourceStream(ns + "." + res))
                using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        internal static string GenerateTextFileContent(SourceInformationModel sim)
        {
            StringBuilder sb = new StringBuilder();
            // Header fields use a width of 20 and wrap their values in single quotes, while
            // connection fields below use a width of 21 and no quotes.
            sb.AppendLine("# This file is auto generated on startup");
            sb.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
            sb.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
            sb.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
            sb.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
            sb.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
            sb.AppendLine(PadString("Debug flag", sim.DebugFlag.ToString(), 20, "'"));
            sb.AppendLine(PadString("Version", sim.Version, 20, "'"));

            int connectionNumber = 1;
            foreach (var sic in sim.Connections)
            {
                sb.AppendLine();
                // The post-increment numbers the blocks from 1, the same way the HTML section
                // does.
                sb.AppendLine($"-- API Connection: #{connectionNumber++} --");
                sb.AppendLine(PadString("Service URI", sic.Uri, 21));
                sb.AppendLine(PadString("Authentication Key", sic.XApiKey, 21));
                // Serializing the connection directly gives the same JSON as GenerateQuickAdd,
                // which the HTML file uses.
                sb.AppendLine(PadString("Quick Add", JsonConvert.SerializeObject(sic), 21));
            }

            sb.AppendLine();
            // A fixed block of blank lines and setup instructions closes every generated text
            // file.
            sb.Append("\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n" +
                      "# In order to use this Monitoring agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:\r\n" +
                      "1. Add/Modify a Monitoring Agent Configuration: https://docs.vendor.example/Documentation/Administration?doc=/2.%20Monitor%20Management/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\r\n" +
                      "    1.1 Use the Quick Add information to get you started with ease or add it from the Gallerel Install and Update tool\r\n" +
                      "2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.\r\n" +
                      "3.  Save\r\n" +
                      "4. Use the Remote Configuration to configure the Monitoring Agent: https://docs.vendor.example/Documentation/Administration?doc=/2.%20Monitor%20Management/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent\r\n" +
                      "5. Create Monitor Views for your business/stakeholders: https://docs.vendor.example/Documentation/Administration?doc=/2.%20Monitor%20Management/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View\r\n" +
                      "6. Stay secure and efficient, make sure to update to the latest version of the Monitoring Agent at all times\r\n" +
                      "\r\n" +
                      "\r\n" +
                      "Send feedback and bug reports to:\r\n" +
                      "support@vendor.example");
            return sb.ToString();
        }

        /// <summary>
        /// Pads title out to spaceLength and wraps value in fnuttValue on both sides, so
        /// PadString("Version", "1.2", 20, "'") gives "Version: " plus 13 spaces plus '1.2'. A
        /// title longer than spaceLength makes the space count negative, and the string constructor
        /// then throws; a null value is concatenated as empty text.
        /// </summary>
        static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
        {
            return title + ": " + new string(' ', (spaceLength - title.Length)) + fnuttValue + value +
                   fnuttValue;
        }
    }
}
