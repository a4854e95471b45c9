/*
 * Manages IIS on the local machine or a named remote server through Microsoft.Web.Administration:
 * application pools, sites, applications, virtual directories, authentication sections, app
 * settings, enabled protocols and site URLs. Nearly every public method gets a fresh ServerManager
 * from GetServerManager, works inside a using block, and calls CommitChanges only when it changes
 * something. Lookups that fail inside a try block are usually rethrown as KeyNotFoundException,
 * with the cause as the inner exception. CreateWebSite hands its ServerManager to
 * CreateVirtualDirectoryIfNotExists and CreateVirtualDir, so their changes and its own are
 * committed on the same manager. Web.config encryption runs the aspnet_regiis tool as a separate
 * process instead of going through the API.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace Gallerel.Libraries.Utils;

/// <summary>
/// Holds no connection between calls. Each method opens its own ServerManager, so the instance only
/// keeps a configured path string.
/// </summary>
public class IISAdministration
{
    /// <summary>
    /// Keeps the default path unless the one-argument constructor replaces it. No method here reads
    /// it when building a ServerManager.
    /// </summary>
    private readonly string _metaBasePath = "IIS://localhost/W3SVC/AppPools";

    public IISAdministration()
    {
    }

    /// <summary>
    /// Runs the parameterless constructor first, then overwrites the default path with the given
    /// one.
    /// </summary>
    public IISAdministration(string paramMetaBasePath)
        : this()
    {
        _metaBasePath = paramMetaBasePath;
    }


    /// <summary>
    /// Returns false when no pool has that name, because the collection indexer yields null for an
    /// unknown name. Otherwise it asks the pool to stop and returns true.
    /// </summary>
    public bool StopApplicationPool(string applicationPoolName, string server)
    {
        using (var serverManager = GetServerManager(server))
        {
            var applicationPool = serverManager.ApplicationPools[applicationPoolName];

            if (applicationPool != null)
            {
                applicationPool.Stop();
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Mirrors StopApplicationPool: false for an unknown name, otherwise Start is called and true
    /// is returned.
    /// </summary>
    public bool StartApplicationPool(string applicationPoolName, string server)
    {
        using (var serverManager = GetServerManager(server))
        {
            var applicationPool = serverManager.ApplicationPools[applicationPoolName];

            if (applicationPool != null)
            {
                applicationPool.Start();
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// An existing pool with that name comes back unchanged, and the runtime, bitness, pipeline and
    /// identity arguments are ignored. Only a missing pool is created, and it is committed on this
    /// same manager.
    /// </summary>
    public ApplicationPool CreateApplicationPoolIfNotExists(string applicationPoolName, string managedRuntimeVersion = "v4.0", bool enable32BitAppOnWin64 = false, bool integratedMode = true, bool customUser = false, string userName = "", string password = "", string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            var pool = serverManager.ApplicationPools[applicationPoolName];

            if (pool == null)
            {
                return InternalCreateApplicationPool(applicationPoolName, managedRuntimeVersion, enable32BitAppOnWin64, integratedMode, customUser, userName, password, serverManager);
            }

            return pool;
        }
    }

    /// <summary>
    /// Adds the pool, applies the settings, then commits. Any exception from adding, configuring or
    /// committing is rethrown as a COMException that carries the pool name, with the original as
    /// the inner exception.
    /// </summary>
    private static ApplicationPool InternalCreateApplicationPool(string applicationPoolName, string managedRuntimeVersion, bool enable32BitAppOnWin64, bool integratedMode, bool customUser, string userName, string password, ServerManager serverManager)
    {
        try
        {
            var pool = serverManager.ApplicationPools.Add(applicationPoolName);

            pool.ManagedRuntimeVersion = managedRuntimeVersion; // v2.0 or v4.0
            pool.Enable32BitAppOnWin64 = enable32BitAppOnWin64; // enable 32-Bit or not

            if (integratedMode)
            {
                pool.ManagedPipelineMode = ManagedPipelineMode.Integrated; // classic or integrated
            }
            else
            {
                pool.ManagedPipelineMode = ManagedPipelineMode.Classic; // classic or integrated
            }

            // Only MissingMethodException is swallowed. Any other failure from setting the start
            // mode reaches the outer catch and aborts the creation.
            try
            {
                SetStartMode(pool);
            }
            catch (MissingMethodException)
            {
                // Might not be compatible with older OS, but this isn't so important
            }

            // When customUser is false the identity is left as the new pool's default, and
            // userName and password are ignored.
            if (customUser)
            {
                pool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                pool.ProcessModel.UserName = userName;
                pool.ProcessModel.Password = password;
            }

            serverManager.CommitChanges();
            return pool;
        }
        catch (Exception ex)
        {
            throw new COMException("The application pool with the name '" + applicationPoolName +
                                   "' cannot be added.", ex);
        }
    }

    /// <summary>
    /// Sits in its own method so that, if StartMode is missing at run time, the
    /// MissingMethodException is raised at the call in InternalCreateApplicationPool, where it is
    /// caught.
    /// </summary>
    private static void SetStartMode(ApplicationPool applicationPool)
    {
        applicationPool.StartMode = StartMode.AlwaysRunning;
    }

    /// <summary>
    /// Unlike CreateApplicationPoolIfNotExists, it does not check for an existing pool first. It
    /// goes straight to the add path, and any failure there comes back as a COMException.
    /// </summary>
    public ApplicationPool CreateApplicationPool(string applicationPoolName, string managedRuntimeVersion, bool enable32BitAppOnWin64, bool integratedMode, bool customUser = false, string userName = "", string password = "", string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            return InternalCreateApplicationPool(applicationPoolName, managedRuntimeVersion, enable32BitAppOnWin64, integratedMode, customUser, userName, password, serverManager);
        }
    }

    /// <summary>
    /// First throws when no pool matches. That exception, and any commit failure, is reported as
    /// KeyNotFoundException, so the method either returns true or throws.
    /// </summary>
    public bool DeleteApplicationPool(string applicationPoolName, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            try
            {
                serverManager.ApplicationPools.Remove(serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).First());
                serverManager.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                throw new KeyNotFoundException("The application pool '" + applicationPoolName + "' does not exist. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// A missing pool makes the indexer return null, the property access then throws, and that
    /// error is rethrown as KeyNotFoundException. The identity type is set on the loaded object and
    /// no commit follows in this method.
    /// </summary>
    public string GetApplicationPoolIdentity(string applicationPoolName, string server)
    {
        using (var serverManager = GetServerManager(server))
        {
            try
            {
                var applicationPool = serverManager.ApplicationPools[applicationPoolName];
                applicationPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                return applicationPool.ProcessModel.UserName;
            }
            catch (Exception ex)
            {
                throw new KeyNotFoundException("The application pool '" + applicationPoolName + "' does not exist. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Copies the pools into a new list before the manager is disposed. Any error while enumerating
    /// is wrapped in an AggregateException.
    /// </summary>
    public List<ApplicationPool> GetApplicationPools(string server = "")
    {
        var result = new List<ApplicationPool>();

        using (var serverManager = GetServerManager(server))
        {
            try
            {
                foreach (var applicationPool in serverManager.ApplicationPools)
                {
                    result.Add(applicationPool);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new AggregateException("Cannot retrieve application pools. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Null, empty or whitespace-only names, and "localhost" in any letter case, open the local
    /// configuration. Any other value is passed to OpenRemote as the server name.
    /// </summary>
    public ServerManager GetServerManager(string server = "")
    {
        if (string.IsNullOrEmpty(server) || string.IsNullOrWhiteSpace(server) || server.ToLower() == "localhost")
        {
            return new ServerManager();
        }

        return ServerManager.OpenRemote(server);
    }

    /// <summary>
    /// FirstOrDefault yields null for an unknown name, so reading ManagedRuntimeVersion throws.
    /// That error reaches the caller as KeyNotFoundException.
    /// </summary>
    public string GetApplicationPoolRunTime(string applicationPoolName, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            try
            {
                return serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).FirstOrDefault().ManagedRuntimeVersion;
            }
            catch (Exception ex)
            {
                throw new KeyNotFoundException("The application pool '" + applicationPoolName + "' was not found. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Unlike the other lookups here, an unknown name returns null rather than throwing, because
    /// FirstOrDefault does not throw on no match.
    /// </summary>
    public ApplicationPool GetApplicationPool(string applicationPoolName, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            try
            {
                return serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw new KeyNotFoundException("The application pool '" + applicationPoolName + "' has not been found. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// An unknown pool name ends in KeyNotFoundException, through the null result of
    /// FirstOrDefault, in the same way as GetApplicationPoolRunTime.
    /// </summary>
    public bool ApplicationPool32BitEnabled(string applicationPoolName, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            try
            {
                return serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).FirstOrDefault().Enable32BitAppOnWin64;
            }
            catch (Exception ex)
            {
                throw new KeyNotFoundException("The application pool '" + applicationPoolName + "' has not been found. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Renames the pool and overwrites the pipeline mode, runtime version and 32-bit flag in one
    /// commit. A missing pool, or a failed commit such as one caused by a clashing new name, is
    /// reported as KeyNotFoundException.
    /// </summary>
    public ApplicationPool UpdateApplicationPool(string name, string newName, bool enable32BitAppOnWin64, ManagedPipelineMode managedPipelineMode, string managedRuntimeVersion, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            try
            {
                var pool = serverManager.ApplicationPools.Where(a => a.Name == name).FirstOrDefault();
                pool.Name = newName;
                pool.ManagedPipelineMode = managedPipelineMode;
                pool.ManagedRuntimeVersion = managedRuntimeVersion;
                pool.Enable32BitAppOnWin64 = enable32BitAppOnWin64;
                serverManager.CommitChanges();
                return pool;
            }
            catch (Exception ex)
            {
                throw new KeyNotFoundException("Application pool '" + name + "' could not be found or saved and therefore not be updated. Exception: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Compares names with ordinal, case-sensitive equality through LINQ Any.
    /// </summary>
    public bool ApplicationPoolExists(string applicationPoolName, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            return serverManager.ApplicationPools.Any(a => a.Name == applicationPoolName);
        }
    }

    /// <summary>
    /// Materialises the sites into a list before the manager is disposed.
    /// </summary>
    public List<Site> GetAllWebSites(string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            return serverManager.Sites.ToList();
        }
    }

    /// <summary>
    /// Both guards run before anything is created: the parent site must exist and the named pool
    /// must already exist, otherwise InvalidOperationException is thrown.
    /// </summary>
    public void CreateWebSite(string physicalRootPath, string physicalApplicationPath, string applicationName, string virtualPath, string parentWebSite, string applicationPool, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            if (!serverManager.Sites.Any(s => s.Name == parentWebSite))
            {
                throw new InvalidOperationException("The Web Site already exists.");
            }

            if (!serverManager.ApplicationPools.Any(apool => apool.Name == applicationPool))
            {
                throw new InvalidOperationException("Cannot add an not-existing app pool to an application.");
            }

            // Makes sure the virtual directory chain exists under the site's root application. The
            // commit for that happens inside CreateVirtualDir on this same manager.
            var parent = CreateVirtualDirectoryIfNotExists(physicalRootPath, virtualPath, parentWebSite, serverManager);

            // Normalises the path to start with a slash. An empty path is left empty. For example,
            // "apps" becomes "/apps".
            if (virtualPath.Length > 0 && virtualPath.First() != '/')
            {
                virtualPath = "/" + virtualPath;
            }

            string newVirtualPath;
            // Builds the application path. "/" with "myapp" gives "/myapp", "/apps" gives
            // "/apps/myapp", and an empty path falls to the else branch and gives "/myapp".
            if (virtualPath == "/")
            {
                newVirtualPath = "/" + applicationName;
            }
            else
            {
                newVirtualPath = virtualPath + "/" + applicationName;
            }

            parent = serverManager.Sites[parentWebSite];

            // An application is added only when the site already has at least one application and
            // none at the new path. If one exists at that path, nothing is changed or committed.
            if (parent.Applications.Count > 0)
            {
                if (!parent.Applications.Any(a => a.Path == newVirtualPath))
                {
                    parent.Applications.Add(newVirtualPath, physicalApplicationPath).ApplicationPoolName = applicationPool;
                    serverManager.CommitChanges();
                }
            }

        }
    }

    /// <summary>
    /// Works only through the site's root application "/". When the site has no applications, or no
    /// root application, nothing is checked or created and the site is returned as is.
    /// </summary>
    public Site CreateVirtualDirectoryIfNotExists(string physicalRootPath, string virtualPath, string parentWebSite, ServerManager mgr)
    {
        var parent = mgr.Sites[parentWebSite];

        if (parent.Applications.Count > 0)
        {
            var rootApplicationPath = parent.Applications["/"];

            if (rootApplicationPath != null)
            {
                var vdir = rootApplicationPath.VirtualDirectories.Where(v => v.Path == virtualPath).FirstOrDefault();

                if (vdir != null)
                {
                    // Compares physical paths case-insensitively. An existing directory that
                    // points somewhere else stops the whole operation with an exception, before
                    // anything new is added.
                    if (String.Compare(vdir.PhysicalPath, physicalRootPath, true) != 0)
                    {
                        throw new Exception($"Virtual Directory '{virtualPath}' exists, but not with the specified physical path: '{physicalRootPath}'. Site name: '{parentWebSite}'");
                    }
                }

                // Check that the virtual path exists, if not, create it (and the ones before it).
                if (!VirtualDirectoryExists(rootApplicationPath, virtualPath))
                {
                    CreateVirtualDir(physicalRootPath, virtualPath, mgr, rootApplicationPath);
                }
            }
        }

        return parent;
    }

    /// <summary>
    /// Always opens the local configuration, since it takes no server argument. Each check that
    /// fails returns false, in order: site, root application, virtual directory, application.
    /// </summary>
    public bool ApplicationExists(string parentWebSite, string virtualPath, string applicationName)
    {
        using (var mgr = new ServerManager())
        {
            if (!mgr.Sites.Any(s => s.Name == parentWebSite))
            {
                return false;
            }

            var parent = mgr.Sites[parentWebSite];

            var rootApp = parent.Applications["/"];
            if (rootApp == null)
            {
                return false;
            }

            if (!VirtualDirectoryExists(rootApp, virtualPath))
            {
                return false;
            }

            // The application path is built from virtualPath as given, with no slash
            // normalisation. For example, "apps" and "myapp" give "/apps/myapp".
            if (parent.Applications.Any(a => a.Path == "/" + virtualPath + "/" + applicationName))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Adds a leading slash before comparing, so "apps" and "/apps" both match a directory stored
    /// as "/apps". The comparison is ordinal and case-sensitive.
    /// </summary>
    private bool VirtualDirectoryExists(Application app, string virtualPath)
    {
        if (virtualPath.Length > 0 && virtualPath.First() != '/')
        {
            virtualPath = "/" + virtualPath;
        }

        return app.VirtualDirectories.Any(v => v.Path == virtualPath);
    }

    /// <summary>
    /// Prefixes the path with a slash so the location path reads, for example, "MySite/apps". Only
    /// the enabled flags of the anonymous and windows authentication sections are written, and both
    /// go into one commit of applicationHost.config.
    /// </summary>
    public void SetAuthentication(string site, string virtualPath, bool windowsAuthentication, bool anonymousAuthentication, bool impersonation, bool cryptateWebConfig, string webconfigpath, string impersonationUserName = "", string impersonationPassword = "", string server = "")
    {
        if (virtualPath.Length > 0 && virtualPath.First() != '/')
        {
            virtualPath = "/" + virtualPath;
        }

        using (var serverManager = GetServerManager(server))
        {
            var cfg = serverManager.GetApplicationHostConfiguration();
            var section = cfg.GetSection("system.webServer/security/authentication/anonymousAuthentication", site + virtualPath);
            section["enabled"] = anonymousAuthentication;

            section = cfg.GetSection("system.webServer/security/authentication/windowsAuthentication", site + virtualPath);
            section["enabled"] = windowsAuthentication;

            serverManager.CommitChanges();
        }
    }

    /// <summary>
    /// Builds the path from the windir environment variable and the 64-bit .NET Framework 4 folder.
    /// The file's existence is not checked here.
    /// </summary>
    private string GetASPNetRegIISExecutablePath()
    {
        return Environment.GetEnvironmentVariable("windir") + @"\Microsoft.NET\Framework64\v4.0.30319\" + "aspnet_regiis.exe";
    }

    public bool EncryptWebConfig(string siteNameOrId, string virtualPath, out string output)
    {
        return CryptWebConfig(true, siteNameOrId, virtualPath, out output);
    }

    public bool DecryptWebConfig(string siteNameOrId, string virtualPath, out string output)
    {
        return CryptWebConfig(false, siteNameOrId, virtualPath, out output);
    }

    private static string StripQuotes(string value)
    {
        return value?.Replace("\"", string.Empty);
    }

    /// <summary>
    /// Runs aspnet_regiis with -pe to encrypt or -pd to decrypt the system.web/identity section of
    /// the given application and site. Success is judged only from the tool's text output.
    /// </summary>
    private bool CryptWebConfig(bool encrypt, string siteNameOrId, string virtualPath, out string output)
    {
        var cryptOrKcrypt = string.Empty;
        if (encrypt)
        {
            cryptOrKcrypt = "-pe";
        }
        else
        {
            cryptOrKcrypt = "-pd";
        }

        // Double quotes are stripped from both values so that each stays a single quoted argument.
        // For example, site "MySite" and path "/apps" give: -pe system.web/identity -app "/apps"
        // -site "MySite".
        var arg = $@"{cryptOrKcrypt} system.web/identity -app ""{StripQuotes(virtualPath)}"" -site ""{StripQuotes(siteNameOrId)}""";

        using var initializeProcess = new System.Diagnostics.Process();
        initializeProcess.StartInfo.FileName = GetASPNetRegIISExecutablePath();
        initializeProcess.StartInfo.Arguments = arg;
        initializeProcess.StartInfo.RedirectStandardOutput = true;
        initializeProcess.StartInfo.RedirectStandardError = true;
        initializeProcess.StartInfo.CreateNoWindow = true;
        initializeProcess.StartInfo.UseShellExecute = false;
        var error = new StringBuilder();
        initializeProcess.ErrorDataReceived += (sender, e) => { if (e.Data != null) error.AppendLine(e.Data); };
        initializeProcess.Start();
        // Reading standard output synchronously while standard error drains through the event
        // keeps either pipe from filling up and blocking the child process.
        initializeProcess.BeginErrorReadLine();

        // The output begins with the quoted executable path and arguments, then gets each standard
        // output line appended, and finally all collected error text.
        output = "\"" + GetASPNetRegIISExecutablePath() + "\"" + " " + arg + System.Environment.NewLine;
        // Standard error is collected in the background while standard output is read.
        while (!initializeProcess.StandardOutput.EndOfStream)
        {
            output += initializeProcess.StandardOutput.ReadLine() + System.Environment.NewLine;
        }

        // Waiting after standard output ends lets the asynchronous error handler finish, so the
        // error text is complete before it is appended.
        initializeProcess.WaitForExit();
        output += error.ToString();

        // The text is matched anywhere in the combined command echo, output and error text, with
        // case-sensitive comparison. The exit code is not consulted.
        if (output.Contains("Succeeded!"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the appSettings collection of the web configuration at the given application path.
    /// </summary>
    public string GetAppSetting(string application, string key, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            var appSettings = (ConfigurationElementCollection)serverManager.GetWebConfiguration(application).GetSection("appSettings").GetCollection();
            foreach (ConfigurationElement elem in appSettings)
            {
                // An element matches when its key attribute has a value equal to the key,
                // compared ordinally and case-sensitively. The first match wins.
                if (elem.Attributes.Any(at => at.Name == "key" && at.Value.ToString() == key))
                {
                    // Assumes the matching element has a value attribute. If FirstOrDefault finds
                    // none it yields null, and reading Value throws.
                    var value = elem.Attributes.Where(at => at.Name == "value").FirstOrDefault().Value;
                    return value.ToString();
                }
            }
        }

        // Returned only when no element in the collection has a key attribute equal to the key.
        return string.Empty;
    }

    /// <summary>
    /// Only existing entries are updated, because nothing in this method adds a new element to the
    /// collection.
    /// </summary>
    public void SetAppSetting(string application, string key, string value, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            var appSettings = (ConfigurationElementCollection)serverManager.GetWebConfiguration(application).GetSection("appSettings").GetCollection();
            foreach (ConfigurationElement elem in appSettings)
            {
                // A key attribute whose value equals the key counts as a match, compared ordinally
                // and case-sensitively. Every matching element gets the new value, and the commit
                // runs even when nothing matched, so a missing key is not added.
                if (elem.Attributes.Any(at => at.Name == "key" && at.Value.ToString() == key))
                {
                    elem.Attributes.Where(at => at.Name == "value").FirstOrDefault().Value = value;
                }
            }
            serverManager.CommitChanges();
        }
    }

    /// <summary>
    /// Creates each missing ancestor of the path as a virtual directory, then adds the full path
    /// itself. For example, "a/b" becomes "/a/b" and splits into "", "a", "b". The loop visits "/",
    /// "/a" and "/a/b", and the Replace call collapses the doubled slash produced by the empty
    /// first part.
    /// </summary>
    private void CreateVirtualDir(string physicalPath, string virtualPath, ServerManager mgr, Application app)
    {
        if (virtualPath.Length > 0 && virtualPath.First() != '/')
        {
            virtualPath = "/" + virtualPath;
        }

        string uriPart = string.Empty;
        var parts = virtualPath.Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            uriPart += "/" + parts[i];
            uriPart = uriPart.Replace("//", "/");

            // The full path is skipped inside the loop because it is added after the loop. Only
            // missing ancestors are added: for "/a/b", "/a" is added if absent, and "/" only if
            // the root application lacks it.
            if (!VirtualDirectoryExists(app, uriPart) && uriPart != virtualPath)
            {
                // Path that just creates directory
                var directoryPath = System.IO.Path.Combine(physicalPath, "IISVirtualPath");
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }

                // Every created ancestor points at the same IISVirtualPath subfolder of the
                // physical root, so they all share one folder.
                app.VirtualDirectories.Add(uriPart, directoryPath);
            }
        }

        // Runs unconditionally. The caller checks beforehand that the full path does not yet
        // exist, then everything is committed together.
        app.VirtualDirectories.Add(virtualPath, physicalPath);
        mgr.CommitChanges();
    }

    /// <summary>
    /// Removes an application, not a site: the one at "/" + virtualPath + "/" + application, such
    /// as "/apps/myapp". When no application has that path, nothing is changed or committed.
    /// </summary>
    public void DeleteWebSite(string parentWebSite, string virtualPath, string application, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            var parrent = serverManager.Sites[parentWebSite];
            string appName = "/" + virtualPath + "/" + application;
            if (parrent.Applications.Any(a => a.Path == appName))
            {
                var app = parrent.Applications.Where(a => a.Path == appName).First();
                parrent.Applications.Remove(app);
                serverManager.CommitChanges();
            }
        }
    }

    /// <summary>
    /// Looks only among the virtual directories of the site's root application. The path is
    /// slash-normalised first, and a directory that is absent leaves the configuration untouched.
    /// </summary>
    public void DeleteVirtualDirectory(string parentWebSite, string virtualPath, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            // Assumes the site exists and has a root application. If the indexer returns null for
            // either, the property access throws.
            var rootAppPath = serverManager.Sites[parentWebSite].Applications["/"];

            if (virtualPath.Length > 0 && virtualPath.First() != '/')
            {
                virtualPath = "/" + virtualPath;
            }

            var vDirPath = virtualPath;
            if (rootAppPath.VirtualDirectories.Any(vd => vd.Path == vDirPath))
            {
                var vd = rootAppPath.VirtualDirectories.Where(vd => vd.Path == vDirPath).FirstOrDefault();
                rootAppPath.VirtualDirectories.Remove(vd);
                serverManager.CommitChanges();
            }
        }
    }

    public Site GetWebSite(string name, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            // The indexer yields null for an unknown site name.
            return serverManager.Sites[name];
        }
    }

    public List<Application> GetWebSiteApplications(string name, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            // Throws when the site is unknown, because the indexer's null result is dereferenced.
            return serverManager.Sites[name].Applications.ToList();
        }
    }

    public Application GetWebSiteApplication(string siteName, string applicationName, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            // The applications indexer takes the application path, such as "/apps/myapp", and
            // yields null when none matches.
            return serverManager.Sites[siteName].Applications[applicationName];
        }
    }

    /// <summary>
    /// Returns the site by name only. The result is the same as the two-argument overload.
    /// </summary>
    public Site GetWebSite(string webSite, string virtualPath, string application, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            return serverManager.Sites[webSite];
        }
    }

    /// <summary>
    /// Despite the name, it tests whether an application exists at "/" + virtualPath + "/" +
    /// application inside the site, and never checks whether the site itself exists.
    /// </summary>
    public bool WebSiteExists(string parentWebSite, string virtualPath, string application, string server = "")
    {
        using (var serverManager = GetServerManager(server))
        {
            var parrent = serverManager.Sites[parentWebSite];
            string appName = "/" + virtualPath + "/" + application;

            if (parrent.Applications.Any(a => a.Path == appName))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Both parts are normalised to start with a slash. Then "apps" and "myapp" give "/apps/myapp",
    /// "/" gives "/myapp", and an empty virtualPath gives "/myapp" as well.
    /// </summary>
    public string GetWebSiteURL(string parentWebSite, string virtualPath, string application, string server = "", string preferProtocol = "https")
    {
        if (virtualPath.Length > 0 && virtualPath.First() != '/')
        {
            virtualPath = "/" + virtualPath;
        }

        if (application.Length > 0 && application.First() != '/')
        {
            application = "/" + application;
        }

        using (var serverManager = GetServerManager(server))
        {
            var parrent = serverManager.Sites[parentWebSite];

            string appName = string.Empty;

            if (virtualPath == "/")
            {
                appName = application;
            }
            else
            {
                appName = virtualPath + application;
            }

            var app = parrent.Applications[appName];

            // A binding with the preferred protocol wins even when it has no endpoint, in which
            // case GetUrlFromBinding returns an empty string. Otherwise the first http or https
            // binding with an endpoint is used, in binding order. With no usable binding the
            // result is empty.
            if (parrent.Bindings.Any(b => b.Protocol == preferProtocol))
            {
                var binding = parrent.Bindings.Where(b => b.Protocol == preferProtocol).First();
                return GetUrlFromBinding(app, binding);
            }
            else
            {
                foreach (var binding in parrent.Bindings)
                {
                    if (binding.EndPoint != null)
                    {
                        if (binding.Protocol == "https" || binding.Protocol == "http")
                        {
                            return GetUrlFromBinding(app, binding);
                        }
                    }
                }
            }

            return String.Empty;
        }
    }

    private static string GetUrlFromBinding(Application app, Binding binding)
    {
        if (binding.EndPoint != null)
        {
            var sb = new StringBuilder();
            sb.Append(binding.Protocol);
            sb.Append("://");

            if (!string.IsNullOrWhiteSpace(binding.Host))
            {
                sb.Append(binding.Host);
            }
            else
            {
                if (object.Equals(binding.EndPoint.Address, IPAddress.Any))
                {
                    var machineName = Environment.MachineName;
                    sb.Append(machineName);
                }
                else
                {
                    sb.Append(binding.EndPoint.Address);
                }
            }

            // The port is left out only for the default pairs, https on 443 and http on 80. Any
            // other protocol, such as net.tcp, always shows its port.
            if ((binding.Protocol == "https" && binding.EndPoint.Port != 443) || (binding.Protocol == "http" && binding.EndPoint.Port != 80) || (binding.Protocol != "https" && binding.Protocol != "http"))
            {
                sb.Append(":");
                sb.Append(binding.EndPoint.Port);
            }

            sb.Append(app.Path);

            // Ensures a trailing slash. A root path "/" stays "/", while "/apps/myapp" becomes
            // "/apps/myapp/".
            if (app.Path.Last() != '/')
            {
                sb.Append('/');
            }

            return sb.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Opening the manager and reading its pool collection both sit inside the try. Any failure,
    /// such as an unreachable remote server, is written to Trace and reported as false instead of
    /// being thrown.
    /// </summary>
    public bool CheckConnection(string server)
    {
        try
        {
            using (var serverManager = GetServerManager(server))
            {
                var appPools = serverManager.ApplicationPools;
                return true;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Returns the list of protocols after the call. It commits only when the protocol was added,
    /// and returns the untouched list when the protocol is already enabled.
    /// </summary>
    public List<string> EnableProtocolIfNotExists(string parentWebSite, string virtualPath, string application, string protocol, string server)
    {
        using (var serverManager = GetServerManager(server))
        {

            var parrent = serverManager.Sites[parentWebSite];
            string appName = "/" + virtualPath + "/" + application;
            // The application path is built from the arguments as given, such as "/apps/myapp". No
            // application at that path yields null, and the next line then throws.
            var app = parrent.Applications.Where(a => a.Path == appName).FirstOrDefault();
            // Entries are trimmed and empty ones dropped, so "http, net.tcp" yields "net.tcp". The
            // protocol comparison is case-insensitive.
            var existingProtocols = app.EnabledProtocols.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();

            if (existingProtocols.Count == 0)
            {
                existingProtocols.Add(protocol);
                app.EnabledProtocols = protocol;
            }
            else if (!existingProtocols.Any(p => p.ToLower() == protocol.ToLower()))
            {
                existingProtocols.Add(protocol);
                // Joins with commas and no spaces. For example, "http" plus "net.tcp" is stored as
                // "http,net.tcp".
                app.EnabledProtocols = String.Join(",", existingProtocols);
            }
            else
            {
                return existingProtocols;
            }

            serverManager.CommitChanges();
            return existingProtocols;
        }
    }

    /// <summary>
    /// Removes only the first entry that matches case-insensitively and rewrites the list. If no
    /// entry matches, it returns without committing.
    /// </summary>
    public void DisableProtocolIfNotExists(string parentWebSite, string virtualPath, string application, string protocol, string server)
    {
        using (var serverManager = GetServerManager(server))
        {

            var parrent = serverManager.Sites[parentWebSite];
            string appName = "/" + virtualPath + "/" + application;
            var app = parrent.Applications.Where(a => a.Path == appName).FirstOrDefault();
            // Entries are trimmed but empty entries are kept. An empty setting therefore splits
            // into one empty entry, and that entry survives the later join.
            var existingProtocols = app.EnabledProtocols.Split(',').Select(p => p.Trim()).ToList();

            if (existingProtocols.Count == 0)
            {
                app.EnabledProtocols = protocol;
            }
            else if (existingProtocols.Any(p => p.ToLower() == protocol.ToLower()))
            {
                // For example, "http,net.tcp" with protocol "NET.TCP" becomes "http".
                existingProtocols.Remove(existingProtocols.Where(p => p.ToLower() == protocol.ToLower()).FirstOrDefault());
                app.EnabledProtocols = String.Join(",", existingProtocols);
            }
            else
            {
                return;
            }

            serverManager.CommitChanges();
        }
    }

    /// <summary>
    /// Splits on commas without trimming. For example, "http, net.tcp" yields "http" and "
    /// net.tcp", with a leading space, unlike the trimmed lists in the two methods above.
    /// </summary>
    public List<string> GetEnabledProtocols(string parentWebSite, string virtualPath, string application, string server)
    {
        using (var serverManager = GetServerManager(server))
        {
            var parrent = serverManager.Sites[parentWebSite];
            string appName = "/" + virtualPath + "/" + application;
            var app = parrent.Applications.Where(a => a.Path == appName).FirstOrDefault();
            var existingProtocols = app.EnabledProtocols.Split(',').ToList();
            return existingProtocols;
        }
    }
}
