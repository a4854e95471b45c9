/*
 * Manages IIS on this machine or a remote server through Microsoft.Web.Administration. It covers
 * application pools, sites, applications, virtual directories, authentication flags, appSettings
 * values and enabled protocols, and uses aspnet_regiis to encrypt or decrypt the
 * system.web/identity section of web.config. Most public methods get their own ServerManager from
 * GetServerManager, make their changes, commit them with CommitChanges on that same manager, and
 * dispose it on return. CreateWebSite hands its manager on to CreateVirtualDirectoryIfNotExists
 * and CreateVirtualDir, so those edits run on one instance. SetAuthentication commits the IIS
 * authentication flags first, then decrypts web.config, edits its identity section through
 * System.Configuration, saves it and can encrypt it again.
 */
using Microsoft.Web.Administration;
using Gallerel.Libraries.Common.Generic;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Configuration;

namespace Gallerel.Libraries.Common.Windows.IIS
{
    /// <summary>
    /// Between calls the class keeps only metaBasePath. Each operation opens and disposes its own
    /// ServerManager, so one instance can serve many servers by passing a different server name per
    /// call.
    /// </summary>
    public class IISAdministration
    {
        /// <summary>
        /// The default points at the application pools node of the local W3SVC metabase, and the
        /// second constructor replaces it.
        /// </summary>
        private readonly string metaBasePath = "IIS://localhost/W3SVC/AppPools";

        /// <summary>
        ///     Initializes a new instance of the IisAdministration class.
        /// </summary>
        public IISAdministration()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the IisAdministration class with paramMetaBasePath.
        /// </summary>
        /// <param name="paramMetaBasePath">The param meta base path.</param>
        public IISAdministration(string paramMetaBasePath)
        {
            metaBasePath = paramMetaBasePath;
        }

        /// <summary>
        ///     Stops specified application pool.
        /// </summary>
        public bool StopApplicationPool(string applicationPoolName, string server)
        {
            // Stop changes the pool's running state rather than its configuration, so no
            // CommitChanges is made before the manager is disposed.
            using (var serverManager = GetServerManager(server))
            {
                // The indexer gives null for an unknown name, which this method reports as false
                // instead of throwing.
                var applicationPool = serverManager.ApplicationPools[applicationPoolName];
                if (applicationPool != null)
                {
                    applicationPool.Stop();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        ///     Starts specified application pool.
        /// </summary>
        public bool StartApplicationPool(string applicationPoolName, string server)
        {

            // This works like StopApplicationPool: it returns false for an unknown pool and true
            // once Start has been called, and commits nothing because only running state changes.
            using (var serverManager = GetServerManager(server))
            {
                var applicationPool = serverManager.ApplicationPools[applicationPoolName];

                if (applicationPool != null)
                {
                    applicationPool.Start();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        ///     Creates the application pool if not exists.
        /// </summary>
        public ApplicationPool CreateApplicationPoolIfNotExists(
            string applicationPoolName,
            string managedRuntimeVersion = "v4.0",
            bool enable32BitAppOnWin64 = false,
            bool integratedMode = true,
            bool customUser = false,
            string userName = "",
            string password = "",
            string server = "")
        {
            // The manager opened here is passed to InternalCreateApplicationPool, which commits on
            // it; the using block disposes it only after that call returns.
            ServerManager serverManager = null;

            using (serverManager = GetServerManager(server))
            {
                var applicationPool = serverManager.ApplicationPools[applicationPoolName];
                // The lookup is by name. An existing pool is returned untouched, so runtime,
                // bitness, pipeline and identity arguments are ignored for it.
                if (applicationPool == null)
                {
                    return InternalCreateApplicationPool(applicationPoolName, managedRuntimeVersion, enable32BitAppOnWin64, integratedMode,
                        customUser, userName, password, serverManager);
                }
                else
                {
                    return applicationPool;
                }
            }
        }

        /// <summary>
        /// Adds a pool on the caller's manager and applies the runtime version, the 32-bit flag,
        /// the pipeline mode, the AlwaysRunning start mode and an optional specific-user identity,
        /// then commits. Any exception in these steps, including one from CommitChanges, is
        /// rethrown as a COMException that names the pool and wraps the original. The caller owns
        /// the manager and disposes it.
        /// </summary>
        private static ApplicationPool InternalCreateApplicationPool(string applicationPoolName, string managedRuntimeVersion, Boolean enable32BitAppOnWin64, Boolean integratedMode, bool customUser,string userName, string password, ServerManager serverManager)
        {
            try
            {
                var newApplicationPool = serverManager.ApplicationPools.Add(applicationPoolName);

                newApplicationPool.ManagedRuntimeVersion = managedRuntimeVersion;
                newApplicationPool.Enable32BitAppOnWin64 = enable32BitAppOnWin64;
                // True selects Integrated and false selects Classic; no other pipeline mode can be
                // chosen through this method.
                if (integratedMode)
                {
                    newApplicationPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                }
                else
                {
                    newApplicationPool.ManagedPipelineMode = ManagedPipelineMode.Classic;
                }

                // Only a MissingMethodException is swallowed here, so on a library without
                // StartMode the pool is still created with its other settings. Any other exception
                // from SetStartMode reaches the outer catch.
                try
                {
                    SetStartMode(newApplicationPool);
                }
                catch (MissingMethodException)
                {
                    //Workaround for Windows 2012 etc. which does not have this method.
                }

                // Credentials are applied only when customUser is true. Otherwise userName and
                // password are ignored and the pool keeps its default identity type.
                if (customUser)
                {
                    newApplicationPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                    newApplicationPool.ProcessModel.UserName = userName;
                    newApplicationPool.ProcessModel.Password = password;
                }

                // None of the settings above reach IIS until this commit.
                serverManager.CommitChanges();

                return newApplicationPool;
            }
            catch (Exception exception)
            {
                throw new COMException($"The application pool named '{applicationPoolName}' cannot be added.", exception);
            }
        }

        /// <summary>
        /// The StartMode assignment sits in its own method so that a MissingMethodException, raised
        /// when this method is compiled against a library lacking the member, surfaces at the call
        /// inside the caller's try block.
        /// </summary>
        private static void SetStartMode(ApplicationPool applicationPool)
        {
            {
                applicationPool.StartMode = StartMode.AlwaysRunning;
            }
        }

        /// <summary>
        ///     Creates application pool.
        /// </summary>
        public ApplicationPool CreateApplicationPool(string applicationPoolName,
            string managedRuntimeVersion,
            bool enable32BitAppOnWin64,
            bool integratedMode,
            bool customUser = false,
            string userName = "",
            string password = "",
            string server = "")
        {
            // This has no existence check and no defaults for runtime, bitness or pipeline mode.
            // An existing name goes straight to Add, and any failure arrives as a COMException.
            using (var serverManager = GetServerManager(server))
            {
                return InternalCreateApplicationPool(applicationPoolName, managedRuntimeVersion, enable32BitAppOnWin64, integratedMode, customUser, userName, password, serverManager);
            }
        }

        /// <summary>
        ///     Deletes the application pool.
        /// </summary>
        public bool DeleteApplicationPool(string applicationPoolName, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {

                {
                    try
                    {
                        // First throws when no pool has the name. That and any commit failure are
                        // rethrown as KeyNotFoundException, so the method returns true or throws
                        // and never returns false.
                        serverManager.ApplicationPools.Remove(serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).First());
                        serverManager.CommitChanges();
                        return true;
                    }
                    catch (Exception exception)
                    {
                        throw new KeyNotFoundException($"The application pool '{applicationPoolName}' does not exist.", exception);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the application pool identity if the pool identity type is defined as a custom identity.
        /// </summary>
        public string GetApplicationPoolIdentity(string applicationPoolName, string server)
        {
            using (var serverManager = GetServerManager(server))
            {
                try
                {
                    // An unknown name leaves pool null, and the next line then throws; the catch
                    // reports this as KeyNotFoundException.
                    var pool = serverManager.ApplicationPools[applicationPoolName];
                    // The identity type is set only on the in-memory object before UserName is
                    // read. Nothing is committed, so the stored configuration keeps its identity
                    // type once the manager is disposed.
                    pool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                    var identity = pool.ProcessModel.UserName;
                    return identity;
                }
                catch (Exception exception)
                {
                    throw new KeyNotFoundException($"The application pool '{applicationPoolName}' does not exist.", exception);
                }
            }
        }

        /// <summary>
        ///     Gets all application pools on the server. Can take long time!
        /// </summary>
        public List<ApplicationPool> GetApplicationPools(string server = "")
        {
            var applicationPools = new List<ApplicationPool>();

            using (var serverManager = GetServerManager(server))
            {
                {
                    try
                    {
                        // The pools are copied into a new list. Any failure while enumerating is
                        // rethrown as an AggregateException wrapping the original exception.
                        foreach (ApplicationPool pool in serverManager.ApplicationPools)
                        {
                            applicationPools.Add(pool);
                        }
                        return applicationPools;
                    }
                    catch (Exception exception)
                    {
                        throw new AggregateException("Cannot retrieve application pools.", exception);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the server manager.
        /// </summary>
        public ServerManager GetServerManager(string server = "")
        {
            if (string.IsNullOrWhiteSpace(server) ||
                Strings.Compare(server, "localhost") ||
                Strings.Compare(server, ".") ||
                Strings.Compare(server, Environment.MachineName) ||
                Strings.Compare(server, "127.0.0.1")) // NOSONAR
            {
                return new ServerManager();
            }
            else
            {
                return ServerManager.OpenRemote(server);
            }
        }

        /// <summary>
        ///     Gets application pool runtime version.
        /// </summary>
        public string GetApplicationPoolRunTime(string applicationPoolName, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                try
                {
                    // FirstOrDefault gives null for an unknown name, so reading
                    // ManagedRuntimeVersion throws; the catch reports that as
                    // KeyNotFoundException.
                    return serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).FirstOrDefault().ManagedRuntimeVersion;
                }
                catch (Exception exception)
                {
                    throw new KeyNotFoundException($"The application pool '{applicationPoolName}' has not been found.", exception);
                }
            }
        }

        /// <summary>
        ///     Gets the application pool.
        /// </summary>
        /// <param name="applicationPoolName">Name of the application pool.</param>
        /// <param name="server">The server.</param>
        public ApplicationPool GetApplicationPool(string applicationPoolName, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                try
                {
                    // Here the null from FirstOrDefault is returned as it is. An unknown name
                    // therefore yields null, and the catch fires only when reading the collection
                    // fails.
                    return serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).FirstOrDefault();
                }
                catch (Exception exception)
                {
                    throw new KeyNotFoundException($"The application pool '{applicationPoolName}' has not been found.", exception);
                }
            }
        }

        /// <summary>
        ///     Returns true is a 32 bit app is enabled on 64 bits windows.
        /// </summary>
        public bool ApplicationPool32BitEnabled(string applicationPoolName, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                try
                {
                    // This uses the same lookup as GetApplicationPoolRunTime: an unknown name ends
                    // in KeyNotFoundException instead of false.
                    return serverManager.ApplicationPools.Where(a => a.Name == applicationPoolName).FirstOrDefault().Enable32BitAppOnWin64;
                }
                catch (Exception exception)
                {
                    throw new KeyNotFoundException($"The application pool '{applicationPoolName}' has not been found.", exception);
                }
            }
        }

        /// <summary>
        ///     Updates the application pool.
        /// </summary>
        /// <param name="name">Current name of the application pool.</param>
        /// <param name="newName">Use if the name will be changed.</param>
        /// <param name="enable32BitAppOnWin65">Allow 32 bit app on Win64 bit.</param>
        /// <param name="managedPipelineMode">Set pipeline mode to classic or integrated and.</param>
        /// <param name="managedRuntimeVersion">The managed runtime version.</param>
        /// <param name="server">Use if the server is not the local machine.</param>
        public ApplicationPool UpdateApplicationPool(string name,
            string newName,
            Boolean enable32BitAppOnWin65,
            ManagedPipelineMode managedPipelineMode,
            string managedRuntimeVersion,
            string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                try
                {
                    // An unknown name leaves pool null, and the first property access throws.
                    // Every failure, including one from CommitChanges, is reported as
                    // KeyNotFoundException.
                    var pool = serverManager.ApplicationPools.Where(a => a.Name == name).FirstOrDefault();
                    // A null or empty newName keeps the current name; otherwise the rename goes
                    // into the same commit as the other settings.
                    if (!string.IsNullOrEmpty(newName))
                    {
                        pool.Name = newName;
                    }

                    // All three settings are overwritten on every call, so callers must pass the
                    // current values for anything they want to keep.
                    pool.ManagedPipelineMode = managedPipelineMode;
                    pool.ManagedRuntimeVersion = managedRuntimeVersion;
                    pool.Enable32BitAppOnWin64 = enable32BitAppOnWin65;
                    serverManager.CommitChanges();
                    return pool;
                }
                catch (Exception exception)
                {
                    throw new KeyNotFoundException($"The application pool '{name}' could not be found, or updating it is a problem.", exception);
                }
            }
        }

        /// <summary>
        ///     Determines if application pool exists.
        /// </summary>
        public bool ApplicationPoolExists(string applicationPoolName, string server = "")
        {
            {
                using (var serverManager = GetServerManager(server))
                {
                    // Names are compared with ==, which is case-sensitive, so "Pool" and "pool" do
                    // not match here.
                    return serverManager.ApplicationPools.Any(a => a.Name == applicationPoolName);
                }
            }
        }

        /// <summary>
        ///     Gets all webites on server.
        /// </summary>
        public List<Site> GetAllWebSites(string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                // ToList copies the Site objects into a list before the manager is disposed.
                return serverManager.Sites.ToList();
            }
        }

        /// <summary>
        ///     Creates new web site
        /// </summary>
        public void CreateWebSite(string physicalRootPath,
            string physicalApplicationPath,
            string applicationName,
            string virtualPath,
            string parentWebSite,
            string applicationPool,
            string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                // Both checks run before any change: the parent site and the pool must already
                // exist. The site check throws without a message.
                if (!serverManager.Sites.Any(s => s.Name == parentWebSite))
                    throw new InvalidOperationException();

                if (!serverManager.ApplicationPools.Any(apool => apool.Name == applicationPool))
                    throw new InvalidOperationException("Cannot add not-existing app pool to an application.");

                // When no virtual directory is mapped at virtualPath under the site's root
                // application, this maps physicalRootPath there and commits on this manager. The
                // site it returns is read again further down.
                var site = CreateVirtualDirectoryIfNotExists(physicalRootPath, virtualPath, parentWebSite, serverManager);

                // A leading slash is added so that the application path can be built from this
                // value: "apps" becomes "/apps", and an empty string stays empty.
                if (virtualPath.Length > 0 && virtualPath.First() != '/')
                {
                    virtualPath = "/" + virtualPath;
                }

                string newVirtualPath;
                // Without this branch the root path would give a double slash. With
                // applicationName "shop", "/" gives "/shop" and "/apps" gives "/apps/shop". An
                // empty virtualPath also gives "/shop", through the else branch.
                if (virtualPath == "/")
                {
                    newVirtualPath = "/" + applicationName;
                }
                else
                {
                    newVirtualPath = virtualPath + "/" + applicationName;
                }

                site = serverManager.Sites[parentWebSite]; // Get site again, and are the required settings
                // A site with no applications gets no new application and nothing is committed. An
                // application already at newVirtualPath is left alone, so its physical path and
                // pool are not changed.
                if (site.Applications.Count > 0)
                {
                    if (!site.Applications.Any(a => a.Path == newVirtualPath))
                    {
                        var application = site.Applications.Add(newVirtualPath, physicalApplicationPath);
                        // The pool name is set before the commit, so the application and its pool
                        // assignment are written together.
                        application.ApplicationPoolName = applicationPool;
                        serverManager.CommitChanges();
                    }
                }
            }
        }

        /// <summary>
        ///     Creates the virtual directory if not exists.
        /// </summary>
        public Site CreateVirtualDirectoryIfNotExists(string physicalRootPath, string virtualPath, string parentWebSite, ServerManager mgr)
        {
            // This works on the caller's manager and does not dispose it; CreateVirtualDir commits
            // on it when a directory is added.
            var site = mgr.Sites[parentWebSite];
            Application parentApplication;

            if (site.Applications.Count > 0) // NOTE: If New Site - there is no virtualPath created
            {
                parentApplication = site.Applications["/"];
                if (parentApplication != null)
                {
                    // The path is matched as given, without the leading slash that
                    // VirtualDirectoryExists adds. The physical path comparison ignores case, so
                    // "C:\Web" and "c:\web" count as the same.
                    var vd = parentApplication.VirtualDirectories.Where(v => v.Path == virtualPath).FirstOrDefault();
                    if (vd != null)
                        if (string.Compare(vd.PhysicalPath, physicalRootPath, true) != 0)
                            throw new Exception("Virtual directory exists, but its physical paths do not match");

                    // Missing intermediate levels are created together with the directory, and
                    // only when nothing exists at the normalized path.
                    if (!VirtualDirectoryExists(parentApplication, virtualPath))
                    {
                        CreateVirtualDir(physicalRootPath, virtualPath, mgr, parentApplication);
                    }
                }
            }
            // The site is returned even when it has no applications and nothing was created.
            return site;
        }

        /// <summary>
        ///     Determines if application exists on webite and virtual top directory.
        /// </summary>
        public Boolean ApplicationExists(string parentWebSite, string virtualPath, string applicationName)
        {
            // This always inspects the local server, because it creates a ServerManager directly
            // instead of going through GetServerManager.
            using (var serverManager = new ServerManager())
            {
                if (!serverManager.Sites.Any(s => s.Name == parentWebSite))
                    return false;

                var site = serverManager.Sites[parentWebSite];
                var application = site.Applications["/"];

                if (application == null)
                    return false;

                if (!VirtualDirectoryExists(application, virtualPath))
                    return false;

                // The expected path is "/" + virtualPath + "/" + applicationName, so virtualPath
                // "apps" with application "shop" looks for "/apps/shop".
                if (site.Applications.Any(a => a.Path == "/" + virtualPath + "/" + applicationName))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        ///     Determines if virtual directory exists.
        /// </summary>
        private Boolean VirtualDirectoryExists(Application app, string virtualPath)
        {
            // A missing leading slash is added before comparing, so "apps" and "/apps" both find
            // "/apps". The comparison with == is case-sensitive.
            if (virtualPath.Length > 0 && virtualPath.First() != '/')
            {
                virtualPath = "/" + virtualPath;
            }

            return app.VirtualDirectories.Any(v => v.Path == virtualPath);
        }

        /// <summary>
        ///     Gets the identity info.
        /// </summary>
        public IdentitySection GetIdentityInformation(string webconfigpath)
        {
            // OpenConfigFile maps the file at webconfigpath so it can be read outside a web
            // application. The cast assumes that system.web/identity is an IdentitySection.
            System.Configuration.Configuration config = OpenConfigFile(webconfigpath);
            var identitySection = (IdentitySection)config.GetSection("system.web/identity");
            return identitySection;
        }

        /// <summary>
        ///     Disables the anonymous authentication add credentials. Enables impersonation and decrypts web.config
        /// </summary>
        public void SetAuthentication(string site, string virtualPath,
            Boolean windowsAuthentication,
            Boolean anonymousAuthentication,
            Boolean impersonation,
            Boolean cryptateWebConfig,
            string webconfigpath,
            string impersonationUserName = "",
            string impersonationPassword = "",
            string server = "")
        {
            // The section location is site + virtualPath, so site "Default Web Site" with
            // virtualPath "apps" gives the location "Default Web Site/apps" after this step.
            if (virtualPath.Length > 0 && virtualPath.First() != '/')
            {
                virtualPath = "/" + virtualPath;
            }

            string output = string.Empty;

            using (var serverManager = GetServerManager(server))
            {
                // Both flags are written to applicationHost.config under a location path rather
                // than to the application's web.config. They are committed before web.config is
                // touched, so they stay applied even if the later decryption or encryption fails.
                var config = serverManager.GetApplicationHostConfiguration();
                var anonymoutAuthenticationSection = config.GetSection("system.webServer/security/authentication/anonymousAuthentication", (site + virtualPath));
                var windowsAuthenticationSection = config.GetSection("system.webServer/security/authentication/windowsAuthentication", (site + virtualPath));

                // Disable Anonymous Authentication based on selected checkbox
                anonymoutAuthenticationSection["enabled"] = anonymousAuthentication;
                windowsAuthenticationSection["enabled"] = windowsAuthentication;

                // Reset with new settings
                serverManager.CommitChanges();
            }

            // When impersonation is false the method ends after the authentication change:
            // web.config is not decrypted, edited or encrypted, and cryptateWebConfig has no
            // effect.
            if (impersonation)
            {
                // Always try to decrypt if impersonation required.
                if (!DecryptWebConfig(site, virtualPath, out output))
                {
                    // output holds the command line followed by the aspnet_regiis output and error
                    // text, so the exception message carries the whole tool log.
                    throw new Exception($@"Failed to decrypt the web.config error: '{output}'");
                }

                // webconfigpath is opened separately from site and virtualPath, so it must point
                // at the same application's web.config that aspnet_regiis has just decrypted.
                var config = OpenConfigFile(webconfigpath);

                var identitySection = (IdentitySection)config.GetSection("system.web/identity");

                // impersonation is always true at this point, so this line sets Impersonate to
                // true.
                identitySection.Impersonate = impersonation;

                // Only if chosen to have a specific user as impersonating user.
                if (impersonation && !string.IsNullOrWhiteSpace(impersonationUserName)) // NOSONAR 
                {
                    identitySection.UserName = impersonationUserName;
                    identitySection.Password = impersonationPassword; // Automatically crypted when when the Save method is called
                    config.Save();

                    // Re-encryption happens only after config.Save has written the file, because
                    // aspnet_regiis works on the file on disk. Without a custom user the section
                    // is re-encrypted the same way after saving.
                    if (cryptateWebConfig)
                    {
                        if (!EncryptWebConfig(site, virtualPath, out output))
                        {
                            throw new Exception($@"Failed to encrypt the web.config errror: '{output}'");
                        }
                    }
                }
                else
                {
                    // Without a user name only Impersonate changes; any UserName and Password
                    // already in the section are saved again as they were.
                    config.Save();

                    if (cryptateWebConfig)
                    {
                        if (!EncryptWebConfig(site, virtualPath, out output))
                        {
                            throw new Exception($@"Failed to encrypt the web.config errror: '{output}'");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Always points at the 64-bit .NET Framework 4 copy of aspnet_regiis under the Windows
        /// folder read from the windir variable. No other framework folder is tried.
        /// </summary>
        private string GetASPNetRegIISExecutablePath()
        {
            // example: C:\Windows\Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis.exe
            var pathToAspNetRegIis = $@"{Environment.GetEnvironmentVariable("windir")}\Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis.exe";
            return pathToAspNetRegIis;
        }

        /// <summary>
        /// Encrypts web.config.
        /// </summary>
        public bool EncryptWebConfig(string siteNameOrId, string virtualPath, out string output)
        {
            // Returns true only when the tool's combined output contains "Succeeded!"; output
            // receives the full log either way.
            return CryptWebConfig(true, siteNameOrId, virtualPath, out output);
        }

        /// <summary>
        /// Decrypts web.config.
        /// </summary>
        public bool DecryptWebConfig(string siteNameOrId, string virtualPath, out string output)
        {
            return CryptWebConfig(false, siteNameOrId, virtualPath, out output);
        }

        /// <summary>
        /// Runs aspnet_regiis with -pe or -pd on the system.web/identity section of the application
        /// at virtualPath in the site siteNameOrId. It blocks until the tool exits, gathers the
        /// command line, standard output and standard error into output, and judges success from
        /// that text. Starting the process throws if the executable is missing.
        /// </summary>
        private bool CryptWebConfig(Boolean encrypt, string siteNameOrId, string virtualPath, out string output)
        {
            string param;

            if (encrypt)
                param = "-pe";
            else
                param = "-pd";

            // Both values are quoted and passed through EscapeArgument. For example, virtualPath
            // "/apps" and site "Default Web Site" give: -pe system.web/identity -app "/apps" -site
            // "Default Web Site".
            string psi = $@"{param} system.web/identity -app ""{EscapeArgument(virtualPath)}"" -site ""{EscapeArgument(siteNameOrId)}""";  // The arguments
            using Process proc = new Process();
            proc.StartInfo.FileName = GetASPNetRegIISExecutablePath();
            proc.StartInfo.Arguments = psi;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.CreateNoWindow = true;
            // UseShellExecute must be false for the streams to be redirected, and CreateNoWindow
            // keeps a console window from appearing.
            proc.StartInfo.UseShellExecute = false;
            var error = new StringBuilder();
            // This handler gathers error lines on a background thread. A null Data marks the end
            // of the stream and is skipped.
            proc.ErrorDataReceived += (sender, e) => { if (e.Data != null) error.AppendLine(e.Data); };
            proc.Start();
            // The asynchronous error read starts before the synchronous output loop, so both pipes
            // keep draining and a tool that writes a lot to standard error does not stall while
            // standard output is read.
            proc.BeginErrorReadLine();

            // The log starts with the quoted executable path and its arguments, so a failure
            // message shows exactly what was run.
            output = $@"""{GetASPNetRegIISExecutablePath()}"" {psi}{Environment.NewLine}";
            while (!proc.StandardOutput.EndOfStream)
            {
                output += proc.StandardOutput.ReadLine() + Environment.NewLine;
            }

            // Standard error is collected in the background while standard output is read, and
            // is appended after the tool has exited.
            proc.WaitForExit();
            output += error.ToString();

            // The exit code is not read; success depends only on "Succeeded!" appearing somewhere
            // in the combined text.
            if (output.Contains("Succeeded!"))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Prepares a value to be placed between double quotes under the usual Windows command-line
        /// parsing rules. Each quote gets a backslash, any backslashes before a quote are doubled,
        /// and trailing backslashes are doubled so that the closing quote added by the caller still
        /// ends the argument.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null and empty values pass through unchanged, so CryptWebConfig then writes an empty
            // quoted argument.
            if (string.IsNullOrEmpty(value))
                return value;

            // For example, x"y becomes x\"y, and x\"y, with one backslash before the quote,
            // becomes x\\\"y.
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // A value ending in backslashes, such as C:\site\, becomes C:\site\\, so the quote
            // that follows it is not read as an escaped quote.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Gets app key value.
        /// </summary>
        public string GetAppSetting(string application, string key, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                // This reads the appSettings collection from the configuration returned for the
                // given application path and scans its elements in order.
                Microsoft.Web.Administration.Configuration appConfiguration = serverManager.GetWebConfiguration(application);
                Microsoft.Web.Administration.ConfigurationSection appSettings = appConfiguration.GetSection("appSettings");
                Microsoft.Web.Administration.ConfigurationElementCollection settingCollection = appSettings.GetCollection();

                foreach (Microsoft.Web.Administration.ConfigurationElement element in settingCollection)
                {
                    // A setting matches when its "key" attribute equals the key. The first match
                    // wins, and empty is returned when nothing matches.
                    if (element.Attributes.Any(at => at.Name == "key" && at.Value.ToString() == key))
                    {
                        // If the matching element has no "value" attribute, FirstOrDefault returns
                        // null and reading Value throws instead of returning empty.
                        return
                            element
                            .Attributes
                            .Where(at => at.Name == "value")
                            .FirstOrDefault()
                            .Value.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets app setting key =  value pair.
        /// </summary>
        public void SetAppSetting(string application, string key, string value, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                Microsoft.Web.Administration.Configuration appConfiguration = serverManager.GetWebConfiguration(application);
                Microsoft.Web.Administration.ConfigurationSection appSettings = appConfiguration.GetSection("appSettings");
                Microsoft.Web.Administration.ConfigurationElementCollection settingCollection = appSettings.GetCollection();
                // Every element whose key matches is updated, not only the first. A key that does
                // not exist is not added: the loop then changes nothing, but CommitChanges still
                // runs.
                foreach (Microsoft.Web.Administration.ConfigurationElement element in settingCollection)
                {
                    if (element.Attributes.Any(at => at.Name == "key" && at.Value.ToString() == key))
                    {
                        element
                            .Attributes
                            .Where(at => at.Name == "value")
                            .FirstOrDefault()
                            .Value = value;
                    }
                }

                // One commit writes all the matched updates, and the manager is disposed right
                // after.
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        ///     Creates virtual directory and attaches mappings to it.
        /// </summary>
        private void CreateVirtualDir(string physicalPath, string virtualPath, ServerManager mgr, Application app)
        {
            if (virtualPath.Length > 0 && virtualPath.First() != '/')
            {
                virtualPath = "/" + virtualPath;
            }

            string currentVPath = string.Empty;

            // Walks each prefix of the path. For "/a/b" the split gives "", "a" and "b", and
            // currentVPath becomes "/", then "/a", then "/a/b". Each missing prefix other than the
            // full path is mapped to physicalPath\IISVirtualPath; the full path is mapped to
            // physicalPath after the loop.
            foreach (var vpath in virtualPath.Split('/'))
            {
                currentVPath = (currentVPath + "/" + vpath).Replace("//", "/");
                if (!VirtualDirectoryExists(app, currentVPath) && currentVPath != virtualPath)
                {
                    // Every intermediate prefix shares this one folder under physicalPath, and the
                    // folder is created only when it is absent.
                    var intermediatePhysicalPath = Path.Combine(physicalPath, "IISVirtualPath");
                    if (!Directory.Exists(intermediatePhysicalPath))
                        Directory.CreateDirectory(intermediatePhysicalPath);

                    app.VirtualDirectories.Add(currentVPath, intermediatePhysicalPath); // Note: We must create intermidate virtual paths pointing to "somewhere", due to bug in IIS (or Microsoft.Web.Administration.dll) we cannot map "/SomeDirectory" if "/" is not mapped.
                }
            }

            // The full path is added without checking, so callers test VirtualDirectoryExists
            // first, as CreateVirtualDirectoryIfNotExists does.
            app.VirtualDirectories.Add(virtualPath, physicalPath);
            // This commit also writes any changes the caller has left pending on mgr.
            mgr.CommitChanges();
        }

        /// <summary>
        ///     Deletes the web site.
        /// </summary>
        public void DeleteWebSite(string parentWebSite, string virtualPath, string application, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[parentWebSite];
                // Only the application at "/" + virtualPath + "/" + application is removed, for
                // example "/apps/shop"; the site and its other applications stay. If no
                // application is at that path, nothing changes and no error is raised.
                string appName = "/" + virtualPath + "/" + application;

                if (site.Applications.Any(a => a.Path == appName))
                {
                    var applicationToDelete = site.Applications.Where(a => a.Path == appName).First();
                    site.Applications.Remove(applicationToDelete);
                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Removes virtual directory.
        /// </summary>
        public void DeleteVirtualDirectory(string parentWebSite, string virtualPath, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[parentWebSite];
                // Only virtual directories of the site's root application are searched. After the
                // leading slash is added, "apps" removes "/apps". If no directory is at that path,
                // nothing is committed.
                var app = site.Applications["/"];

                if (virtualPath.Length > 0 && virtualPath.First() != '/')
                {
                    virtualPath = "/" + virtualPath;
                }

                var vDirPath = virtualPath;
                if (app.VirtualDirectories.Any(vd => vd.Path == vDirPath))
                {
                    var virtualDirectoryToDelete = app.VirtualDirectories.Where(vd => vd.Path == vDirPath).FirstOrDefault();
                    app.VirtualDirectories.Remove(virtualDirectoryToDelete);

                    serverManager.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Gets the website without any virtual path.
        /// </summary>
        public Site GetWebSite(string name, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                // The site is looked up by name on a manager that is disposed when this method
                // returns.
                var site = serverManager.Sites[name];
                return site;
            }
        }

        /// <summary>
        /// Gets the website applications.
        /// </summary>
        public List<Application> GetWebSiteApplications(string name, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[name];
                // ToList copies the site's applications into a list before the manager is
                // disposed.
                return site.Applications.ToList();
            }
        }

        /// <summary>
        /// Gets the application.
        /// </summary>
        public Application GetWebSiteApplication(string siteName, string applicationName, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                // applicationName is used as the application's path key in the site, for example
                // "/apps/shop".
                return serverManager.Sites[siteName].Applications[applicationName];
            }
        }

        /// <summary>
        /// Gets the web site with virtual path and application.
        /// </summary>
        public Site GetWebSite(string webSite, string virtualPath, string application, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[webSite];
                return site;
            }
        }

        /// <summary>
        /// Determines if website exists.
        /// </summary>
        public Boolean WebSiteExists(string parentWebSite, string virtualPath, string application, string server = "")
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[parentWebSite];
                // Only the application path is checked, built the same way as in DeleteWebSite;
                // virtualPath "apps" with application "shop" gives "/apps/shop".
                string appName = "/" + virtualPath + "/" + application;

                if (site.Applications.Any(a => a.Path == appName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Retrives the URL from the binding.
        /// </summary>
        /// <param name="parentWebSite">The parent web site</param>
        /// <param name="virtualPath">Virtual directory</param>
        /// <param name="application">The applicaiton</param>
        /// <param name="server">The server holding the IIS</param>
        /// <param name="preferProtocol">Sometimes there are more than 1 binding. We can fetch one using this parameter. http or https</param>
        /// <returns>The URL</returns>
        public string GetWebSiteURL(string parentWebSite, string virtualPath, string application, string server = "", string preferProtocol = "https")
        {
            // Both parts get a leading slash, so virtualPath "apps" with application "shop" gives
            // "/apps/shop", while virtualPath "/" leaves just "/shop".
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
                var site = serverManager.Sites[parentWebSite];

                var appName = virtualPath == "/" ? application : virtualPath + application;

                // GetUrlFromBinding reads this application's Path, so appName must match an
                // application that exists in the site.
                var app = site.Applications[appName];

                // The first binding with the preferred protocol wins, even if its EndPoint is
                // null, in which case the result is empty. Otherwise the first http or https
                // binding with an endpoint is used, and empty is returned when there is none.
                if (site.Bindings.Any(b => b.Protocol == preferProtocol))
                {
                    var binding = site.Bindings.Where(b => b.Protocol == preferProtocol).First();
                    return GetUrlFromBinding(app, binding);
                }
                else
                {
                    foreach (var binding in site.Bindings)
                    {
                        if (binding.EndPoint != null)
                        {
                            if (binding.Protocol == "https" || binding.Protocol == "http")
                            {
                                return GetUrlFromBinding(app, binding);
                            }
                        }
                    }
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Builds protocol, "://", host, an optional port and the application path. A host header
        /// wins. Without one, a wildcard address becomes this machine's name and a specific address
        /// is written as it is. For example, an https binding on port 8443 with app path
        /// "/apps/shop" gives https, the host, ":8443" and then "/apps/shop/".
        /// </summary>
        private static string GetUrlFromBinding(Application app, Binding binding)
        {
            if (binding.EndPoint != null)
            {
                StringBuilder urlBuilder = new StringBuilder();
                urlBuilder.Append(binding.Protocol);
                urlBuilder.Append("://");

                if (!string.IsNullOrWhiteSpace(binding.Host))
                {
                    urlBuilder.Append(binding.Host);
                }
                else
                {
                    if (Equals(binding.EndPoint.Address, IPAddress.Any))
                    {
                        // Environment.MachineName is the name of the machine running this code,
                        // and it is used even when the manager points at a remote server.
                        string machineName = Environment.MachineName;
                        urlBuilder.Append(machineName);
                    }
                    else
                    {
                        urlBuilder.Append(binding.EndPoint.Address);
                    }
                }
                // The port is left out only for https on 443 and for http on 80; any other
                // protocol always shows its port.
                if ((binding.Protocol == "https" && binding.EndPoint.Port != 443) || (binding.Protocol == "http" && binding.EndPoint.Port != 80) || (binding.Protocol != "https" && binding.Protocol != "http"))
                {
                    urlBuilder.Append(":");
                    urlBuilder.Append(binding.EndPoint.Port);
                }

                urlBuilder.Append(app.Path);
                // A trailing slash is added unless the path already ends in one, so the root
                // application "/" gives a URL ending in a single slash.
                if (app.Path.Last() != '/')
                {
                    urlBuilder.Append('/');
                }

                return urlBuilder.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        ///     Opens the config file for a specified path.
        /// </summary>
        public static System.Configuration.Configuration OpenConfigFile(string configPath)
        {
            // Maps the file's folder as the root virtual directory "/" with the file's own name as
            // its configuration file. This lets any file name, not only web.config, be opened and
            // saved with System.Configuration outside a running web application.
            FileInfo mappedFile = new FileInfo(configPath);

            VirtualDirectoryMapping rootDirectoryMapping = new VirtualDirectoryMapping(mappedFile.DirectoryName, true, mappedFile.Name);
            System.Configuration.Configuration configuration = WebConfigurationManager.OpenMappedWebConfiguration(new WebConfigurationFileMap
            {
                VirtualDirectories =
                        {
                            {"/", rootDirectoryMapping}
                        }
            }, "/");
            return configuration;
        }

        /// <summary>
        ///     Check if the server can be reach through a plain WMI connection
        /// </summary>
        /// <param name="server">The server to check.</param>
        /// <returns>True if the check was successful, otherwise false.</returns>
        public bool CheckConnection(string server)
        {
            try
            {
                // Creating the manager and reading ApplicationPools is the whole test. Any
                // exception along the way is written to the trace and turned into false, so
                // callers see the cause only in the trace output.
                using (var serverManager = GetServerManager(server))
                {
                    var pools = serverManager.ApplicationPools;
                    return true;
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine(error.ToString());
                return false;
            }
        }

        /// <summary>
        ///     Enables the protocol on the application if it is not already enabled.
        /// </summary>
        /// <param name="parentWebSite">The websitename in IIS</param>
        /// <param name="virtualPath">If a virtual directory is used, can be left out</param>
        /// <param name="application">Application name</param>
        /// <param name="protocol">The protocol to make sure it is enabled. Possibly: https</param>
        /// <param name="server">The server to check.</param>
        /// <returns>The allowed enabled protocols as a list</returns>
        public List<string> EnableProtocolIfNotExists(string parentWebSite, string virtualPath, string application, string protocol, string server)
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[parentWebSite];
                // The path is "/" + virtualPath + "/" + application. An unmatched path leaves app
                // null, and reading EnabledProtocols then throws.
                string appName = "/" + virtualPath + "/" + application;

                var app = site.Applications.FirstOrDefault(a => a.Path == appName);

                // Entries are trimmed and empty ones dropped, so an empty EnabledProtocols gives
                // an empty list and the protocol is set alone.
                var enableProtocols = app.EnabledProtocols.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                if (enableProtocols.Count == 0)
                {
                    enableProtocols.Add(protocol);
                    app.EnabledProtocols = protocol;
                } 
                else if (!enableProtocols.Any(p => p.ToLower() == protocol.ToLower()))
                {
                    // Matching ignores case. For example, "http, net.tcp" with protocol "https"
                    // becomes "http,net.tcp,https", with the spaces dropped by the trim.
                    enableProtocols.Add(protocol);
                    app.EnabledProtocols = string.Join(",", enableProtocols);                 
                } else {
                    // When the protocol is already present, the current list is returned and
                    // nothing is committed.
                    return enableProtocols;
                }

                serverManager.CommitChanges();

                return enableProtocols;
            }
        }

        /// <summary>
        ///     Disables the protocol on the application if it is enabled.
        /// </summary>
        /// <param name="parentWebSite">The websitename in IIS</param>
        /// <param name="virtualPath">If a virtual directory is used, can be left out</param>
        /// <param name="application">Application name</param>
        /// <param name="protocol">The protocol to disable. Possibly: https</param>
        /// <param name="server">The server to check.</param>
        public void DisableProtocolIfNotExists(string parentWebSite, string virtualPath, string application, string protocol, string server)
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[parentWebSite];
                string appName = "/" + virtualPath + "/" + application;

                var app = site.Applications.FirstOrDefault(a => a.Path == appName);

                // Entries are trimmed and compared without regard to case, and only the first
                // match is removed. For example, "http,https" with protocol "HTTPS" leaves "http",
                // and removing the only entry leaves EnabledProtocols empty. A protocol that is
                // not in the list returns without committing.
                var enableProtocols = app.EnabledProtocols.Split(',').Select(p => p.Trim()).ToList();
                if (enableProtocols.Count == 0)
                {
                    app.EnabledProtocols = protocol;
                }
                else if (enableProtocols.Any(p => p.ToLower() == protocol.ToLower()))
                {
                    enableProtocols.Remove(enableProtocols.FirstOrDefault(p => p.ToLower() == protocol.ToLower()));
                    app.EnabledProtocols = string.Join(",", enableProtocols);
                } else {
                    return;
                }

                serverManager.CommitChanges();
            }
        }

        /// <summary>
        ///     Gets the enabled protocols of the application.
        /// </summary>
        /// <param name="parentWebSite">The websitename in IIS</param>
        /// <param name="virtualPath">If a virtual directory is used, can be left out</param>
        /// <param name="application">Application name</param>
        /// <param name="server">The server to check.</param>
        /// <returns>The enabled protocols as a list</returns>
        public List<string> GetEnabledProtocols(string parentWebSite, string virtualPath, string application, string server)
        {
            using (var serverManager = GetServerManager(server))
            {
                var site = serverManager.Sites[parentWebSite];
                string appName = "/" + virtualPath + "/" + application;

                var app = site.Applications.FirstOrDefault(a => a.Path == appName);

                // Entries are split on commas without trimming, so "http, https" gives "http" and
                // " https" with its leading space, and an empty value gives one empty string.
                return app.EnabledProtocols.Split(',').ToList();
            }
        }

    }
}
