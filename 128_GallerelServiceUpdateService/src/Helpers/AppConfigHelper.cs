/*
 * Reads and rewrites XML application config files for an update process. The Get methods capture
 * current connection strings, endpoints, appSettings entries, identity elements and the services
 * section as setting objects marked with the add action. The Set methods apply such objects back.
 * Each XML-based Set method loads the file afresh through LoadAppConfig, edits it with XPath and
 * saves it to the same path; a setting with action none returns before anything is read.
 * Connection strings go through a System.Configuration.Configuration object from
 * GetAppConfiguration, which GetConnectionString and SetConnectionString both take. The only
 * shared state is the static logger.
 */
using log4net;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

using Gallerel.Libraries.Common.Generic;

using Gallerel.Libraries.Models.Update.AppSettings;

namespace Gallerel.Service.UpdateService.Helpers
{
    public static class AppConfigHelper
    {
        /// <summary>
        /// For add, only the address of existing endpoints whose name attribute equals setting.Name
        /// is changed; no endpoint is ever created. For remove, every matching element is deleted.
        /// An element without a name attribute matches only when setting.Name is null, because the
        /// ?. yields null.
        /// </summary>
        public static void SetEndPoint(string configPath, EndPoint setting)
        {
            if (setting.Action == SettingsAction.none) return;

            var doc = LoadAppConfig(configPath);

            
            // setting.XmlPath selects all candidate elements; the name match is done in the loops
            // below, not in the XPath.
            var nodes = doc.SelectNodes(setting.XmlPath);

            if (setting.Action == SettingsAction.add)
            {
                if (nodes.Count == 0)
                {

                    Exception error = new Exception("No <endpoint> is found in app.config");
                }

                bool found = false;

                // Every matching endpoint gets the same address, not only the first one found.
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    if (nodes[i].Attributes["name"]?.Value == setting.Name)
                    {
                        found = true;
                        nodes[i].Attributes["address"].Value = setting.Address;
                    }
                }

                if (!found)
                {

                    // Throwing here leaves the file unchanged, since doc.Save is reached only
                    // after this branch.
                    throw new Exception("No <endpoint> with name '" + setting.Name + "' is found in app.config");
                }
            }
            else if (setting.Action == SettingsAction.remove)
            {
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    if (nodes[i].Attributes["name"]?.Value == setting.Name)
                    {
                        nodes[i].ParentNode.RemoveChild(nodes[i]);
                    }
                }
            }

            // The whole document is written back over configPath, also for remove when nothing
            // matched.
            doc.Save(configPath);
        }

        /// <summary>
        /// Acts as an upsert on elements keyed by their key attribute. For add, every element with
        /// a matching key is rewritten. When no key matches, one new element is created under the
        /// XPath's parent.
        /// </summary>
        public static void SetAppSetting(string configPath, Add setting)
        {


            if (setting.Action == SettingsAction.none) return;

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes(setting.XmlPath);

            if (setting.Action == SettingsAction.add)
            {
                if (nodes.Count == 0)
                {
                    // CreateNewNode returns null when the parent path is missing; then nothing is
                    // added, but the file is still saved below.
                    XmlNode newNode = CreateNewNode(doc, setting.XmlPath);
                    if (newNode != null)
                    {
                        SetAdd(doc, newNode, setting);
                    }
                }
                else
                {
                    bool updatedAddNode = false;
                    for (int i = nodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = nodes[i];

                        if (node.Attributes["key"].Value == setting.Key)
                        {
                            updatedAddNode = true;
                            // SetAdd replaces all attributes, so any attribute other than key and
                            // value on a matched element is dropped.
                            SetAdd(doc, node, setting);
                        }
                    }

                    if (!updatedAddNode)
                    {
                        XmlNode newNode = CreateNewNode(doc, setting.XmlPath);
                        SetAdd(doc, newNode, setting);
                    }
                }
            }
            else if (setting.Action == SettingsAction.remove)
            {
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    // Removes every element carrying the key, not just the first.
                    if (nodes[i].Attributes["key"].Value == setting.Key)
                    {
                        nodes[i].ParentNode.RemoveChild(nodes[i]);
                    }
                }
            }

            try
            {
                doc.Save(configPath);
            }
            catch
            {
                // When the first save throws, the method waits two seconds and tries exactly once
                // more; a second failure reaches the caller.
                Thread.Sleep(2000);
                doc.Save(configPath);
            }
        }

        /// <summary>
        /// Clears every attribute of node, then writes key followed by value. Child nodes of node
        /// are left in place.
        /// </summary>
        static void SetAdd(XmlDocument doc, XmlNode node, Add setting)
        {
            node.Attributes.RemoveAll();

            var keyAtt = doc.CreateAttribute("key");
            keyAtt.Value = setting.Key;
            node.Attributes.Append(keyAtt);

            var valueAtt = doc.CreateAttribute("value");
            valueAtt.Value = setting.Value;
            node.Attributes.Append(valueAtt);
        }

        /// <summary>
        /// No caching: each call parses the current file from disk into a new XmlDocument, and load
        /// errors reach the caller.
        /// </summary>
        public static XmlDocument LoadAppConfig(string configPath)
        {
            var doc = new XmlDocument();
            doc.Load(configPath);
            return doc;
        }

        public static void SetConnectionString(System.Configuration.Configuration configuration, ConnectionString setting)
        {
            StackTrace stackTrace = new StackTrace();
            // Logs the name of the calling method, taken from stack frame 1, along with the action
            // and name.
            _log.Debug($"SetConnectionString from '{stackTrace.GetFrame(1).GetMethod().Name}' Action: {setting.Action}, Setting Name: {setting.Name}");

            // For add, the value stored is the one returned by
            // DatabaseHelper.SetSqlConnectionSecurityProperties with both flags true, not the raw
            // setting value.
            if (setting.Action == SettingsAction.add)
            {
                _log.Debug($"Setting security properties for connection string '{setting.Name}'");

                // Set security properties for the connection string
                setting.Value = DatabaseHelper.SetSqlConnectionSecurityProperties(setting.Value, true, true);
            }

            // Action none returns here without calling configuration.Save.
            if (setting.Action == SettingsAction.none) return;

            // The indexer yields null for an unknown name, and that null selects creation below.
            var connectionString = configuration.ConnectionStrings.ConnectionStrings[setting.Name];

            _log.Debug($"connectionString: {connectionString?.Name}");
            _log.Debug($"configuration.ConnectionStrings: {configuration.ConnectionStrings.ConnectionStrings[setting.Name]?.Name}");

            if (setting.Action == SettingsAction.add)
            {
                if (connectionString == null)
                {
                    // The provider name is passed only when it is not blank.
                    if (string.IsNullOrWhiteSpace(setting.ProviderName))
                    {
                        configuration.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(setting.Name, setting.Value));
                    }
                    else
                    {
                        configuration.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(setting.Name, setting.Value, setting.ProviderName));
                    }
                }
                else
                {

                    connectionString.ConnectionString = setting.Value;                    
                    // Updating an existing entry also overwrites its ProviderName, even with a
                    // blank value.
                    connectionString.ProviderName = setting.ProviderName;

                    configuration.ConnectionStrings.ConnectionStrings[setting.Name].ConnectionString = connectionString.ConnectionString;
                }
            }
            else if (setting.Action == SettingsAction.remove)
            {
                if (connectionString != null)
                {
                    // Remove on an absent name changes nothing, but Save below still runs.
                    configuration.ConnectionStrings.ConnectionStrings.Remove(setting.Name);
                }
            }

            // Writes to the file the Configuration was opened from, such as the one mapped in
            // GetAppConfiguration.
            configuration.Save();
        }

        /// <summary>
        /// The path is built with Path.Combine, so installPath "C:\App", folder "Service" and
        /// configFilename "app.config" give "C:\App\Service\app.config".
        /// ConfigurationUserLevel.None opens it without any user-level config layered on top.
        /// </summary>
        public static System.Configuration.Configuration GetAppConfiguration(string installPath, string folder, string configFilename)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(installPath, folder, configFilename) };

            var configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            return configuration;
        }

        /// <summary>
        /// Sets the identity.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <param name="setting">The setting.</param>
        internal static void SetIdentity(string configPath, Identity setting)
        {
            // For add, impersonation attributes are written into every element matching
            // setting.XmlPath, or into one new element when there is none. Remove deletes all
            // matches regardless of their content.
            if (setting.Action == SettingsAction.none) return;

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes(setting.XmlPath);

            if (setting.Action == SettingsAction.add)
            {
                if (nodes.Count == 0)
                {
                    XmlNode newNode = CreateNewNode(doc, setting.XmlPath);
                    SetIdentityValues(doc, newNode, setting);
                }
                else
                {
                    for (int i = nodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = nodes[i];
                        SetIdentityValues(doc, node, setting);
                    }
                }
            }
            else if (setting.Action == SettingsAction.remove)
            {
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    nodes[i].ParentNode.RemoveChild(nodes[i]);
                }
            }

            doc.Save(configPath);
        }

        /// <summary>
        /// Sets the services raw.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <param name="setting">The setting.</param>
        internal static void SetServicesRaw(string configPath, IdentityRaw setting)
        {

            // The services XPath is fixed here and setting.XmlPath is not used. For add, every
            // existing services element is removed first and then rebuilt from the renamed
            // setting.XmlNode.
            if (setting.Action == SettingsAction.none) return;

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes("/configuration/system.serviceModel/services");

            if (setting.Action == SettingsAction.add)
            {

                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    // Removing the old elements first means the section is replaced rather than
                    // merged.
                    nodes[i].ParentNode.RemoveChild(nodes[i]);
                }

                // Get the node again!
                nodes = doc.SelectNodes("/configuration/system.serviceModel/services");


                // Update name attribute of service element
                XmlNode updateNode = setting.XmlNode;

                // This changes setting.XmlNode itself, so the caller's node keeps the renamed
                // values afterwards. Only the attributes of direct children are checked. For
                // example, "IM.Services.LogApiService.Foo" becomes "Gallerel.LogApi.Foo".
                for (int i = updateNode.ChildNodes.Count - 1; i >= 0; i--)
                {

                    var childNode = updateNode.ChildNodes[i];

                    for (int j = 0; j < childNode.Attributes.Count; j++)
                    {
                        if (Strings.Compare(childNode.Attributes[j].Name, "name", true))
                        {
                            if (childNode.Attributes[j].Value.StartsWith("IM.Services.LogApiService.", StringComparison.InvariantCultureIgnoreCase))
                            {
                                childNode.Attributes[j].Value = childNode.Attributes[j].Value.Replace("IM.Services.LogApiService.", "Gallerel.LogApi.");
                            }
                        }
                    }


                }


                // After the removal above, the fresh selection normally matches nothing, so a new
                // services element is created under system.serviceModel and filled from the
                // captured node.
                if (nodes.Count == 0)
                {
                    var newNode = CreateNewNode(doc, "/configuration/system.serviceModel/services");

                    if (newNode != null)
                    {
                        SetIdentityValuesRaw(doc, newNode, setting.XmlNode);
                    }
                }
                else
                {
                    for (int i = nodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = nodes[i];

                        SetIdentityValuesRaw(doc, node, setting.XmlNode);
                    }
                }
            }
            else if (setting.Action == SettingsAction.remove)
            {
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    nodes[i].ParentNode.RemoveChild(nodes[i]);
                }
            }

            doc.Save(configPath);
        }

        /// <summary>
        /// Sets the identity raw.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <param name="setting">The setting.</param>
        internal static void SetIdentityRaw(string configPath, IdentityRaw setting)
        {
            // Works like SetIdentity, but copies every attribute and child of setting.XmlNode
            // instead of building attributes from fields.
            if (setting.Action == SettingsAction.none) return;

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes(setting.XmlPath);

            if (setting.Action == SettingsAction.add)
            {
                if (nodes.Count == 0)
                {
                    XmlNode newNode = CreateNewNode(doc, setting.XmlPath);
                    SetIdentityValuesRaw(doc, newNode, setting.XmlNode);
                }
                else
                {
                    for (int i = nodes.Count - 1; i >= 0; i--)
                    {
                        XmlNode node = nodes[i];

                        SetIdentityValuesRaw(doc, node, setting.XmlNode);
                    }
                }
            }
            else if (setting.Action == SettingsAction.remove)
            {
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    nodes[i].ParentNode.RemoveChild(nodes[i]);
                }
            }

            doc.Save(configPath);
        }

        /// <summary>
        /// Splits the XPath at its last slash; "/configuration/appSettings/add" gives node name
        /// "add" and parent path "/configuration/appSettings". The new element uses an empty
        /// namespace URI. A path with no slash makes LastIndexOf return -1, and the Substring call
        /// then throws ArgumentOutOfRangeException.
        /// </summary>
        private static XmlNode CreateNewNode(XmlDocument doc, string xmlPath)
        {
            // Get Node Name
            var nodeName = xmlPath.Substring(xmlPath.LastIndexOf('/') + 1);

            // Get path to parent
            var parentPath = xmlPath.Substring(0, xmlPath.LastIndexOf('/'));

            // Only the first node matching the parent path is used; null is returned when there is
            // none.
            var parent = doc.SelectSingleNode(parentPath);

            if (parent != null)
            {
                var newNode = doc.CreateNode(XmlNodeType.Element, nodeName, "");
                // Prepending makes the new element the first child of its parent.
                parent.PrependChild(newNode);

                return newNode;
            }

            return null;
        }

        /// <summary>
        /// Replaces node's attributes with copies of xmlNode's, by name and value, then
        /// deep-imports each child of xmlNode. Existing children of node are not removed, so the
        /// imported children are appended after them.
        /// </summary>
        private static void SetIdentityValuesRaw(XmlDocument doc, XmlNode node, XmlNode xmlNode)
        {
            node.Attributes.RemoveAll();

            if (xmlNode.Attributes != null)
            {
                foreach (XmlAttribute att in xmlNode.Attributes)
                {
                    var newAtt = doc.CreateAttribute(att.Name);
                    newAtt.Value = att.Value;

                    node.Attributes.Append(newAtt);
                }
            }

            if (xmlNode.HasChildNodes)
            {
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    // ImportNode is needed because xmlNode can belong to another XmlDocument, such
                    // as the one loaded by GetIdentityRaw, and a foreign node cannot be appended
                    // directly.
                    var node2 = doc.ImportNode(childNode, true);

                    node.AppendChild(node2);
                }
            }
        }

        private static void SetIdentityValues(XmlDocument doc, XmlNode node, Identity setting)
        {
            node.Attributes.RemoveAll();

            var atImpersonate = doc.CreateAttribute("impersonate");
            // bool.ToString gives "True" or "False", so ToLower turns it into "true" or "false".
            atImpersonate.Value = setting.Impersonate.ToString().ToLower();
            node.Attributes.Append(atImpersonate);

            // When impersonation is off, only impersonate is written, and RemoveAll has already
            // dropped any earlier userName and password.
            if (setting.Impersonate)
            {
                var atUserName = doc.CreateAttribute("userName");
                atUserName.Value = setting.Account.Name;
                node.Attributes.Append(atUserName);

                var atPassword = doc.CreateAttribute("password");
                atPassword.Value = setting.Account.Password;
                node.Attributes.Append(atPassword);
            }
        }

        /// <summary>
        /// The _log
        /// </summary>
        private static ILog _log = LogManager.GetLogger("AppConfigHelper");

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        internal static List<ConnectionString> GetConnectionString(System.Configuration.Configuration configuration)
        {
            var list = new List<ConnectionString>();

            // Every entry the file itself holds is returned with the add action, so applying the
            // list again adds or updates each one; those inherited from machine.config are not.
            for (int i = 0; i < configuration.ConnectionStrings.ConnectionStrings.Count; i++)
            {
                if (!configuration.ConnectionStrings.ConnectionStrings[i].ElementInformation.IsPresent)
                    continue;

                var setting = new ConnectionString
                {
                    Action = SettingsAction.add,
                    Name = configuration.ConnectionStrings.ConnectionStrings[i].Name,
                    Value = configuration.ConnectionStrings.ConnectionStrings[i].ConnectionString,
                    ProviderName = configuration.ConnectionStrings.ConnectionStrings[i].ProviderName
                };

                list.Add(setting);
            }

            return list;
        }

        /// <summary>
        /// Gets the end points.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <returns></returns>
        internal static List<EndPoint> GetEndPoints(string configPath)
        {
            var list = new List<EndPoint>();

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes((new EndPoint()).XmlPath);

            if (nodes.Count == 0) return list;

            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                var setting = new EndPoint()
                { Action = SettingsAction.add };

                if (nodes[i].Attributes["name"] != null)
                {
                    setting.Name = nodes[i].Attributes["name"].Value;
                }

                setting.Address = nodes[i].Attributes["address"].Value;

                list.Add(setting);
            }

            return list;
        }

        /// <summary>
        /// Gets the services raw.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <returns></returns>
        internal static IdentityRaw GetServicesRaw(string configPath)
        {
            var setting = new IdentityRaw();

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes (@"/configuration/system.serviceModel/services");

            if (nodes.Count == 0) return null;


            setting.Action = SettingsAction.add;
            setting.XmlNode = nodes[0];

            return setting;
        }

        /// <summary>
        /// Gets the application setting.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <returns></returns>
        internal static List<Add> GetAppSetting(string configPath)
        {
            var list = new List<Add>();

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes((new Add()).XmlPath);

            if (nodes.Count == 0) return list;

            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                var setting = new Add
                {
                    Action = SettingsAction.add,
                    Key = nodes[i].Attributes["key"].Value,
                    Value = nodes[i].Attributes["value"].Value
                };
                list.Add(setting);
            }

            return list;
        }

        /// <summary>
        /// Gets the identity raw.
        /// </summary>
        /// <param name="configPath">The configuration path.</param>
        /// <returns></returns>
        internal static IdentityRaw GetIdentityRaw(string configPath)
        {
            var setting = new IdentityRaw();

            var doc = LoadAppConfig(configPath);

            var nodes = doc.SelectNodes((new IdentityRaw()).XmlPath);

            if (nodes.Count == 0) return null;


            setting.Action = SettingsAction.add;
            setting.XmlNode = nodes[0];

            return setting;
        }
    }
}
