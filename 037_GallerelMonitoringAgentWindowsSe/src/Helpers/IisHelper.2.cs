/*
 * Reads IIS state from a Windows server, turns it into monitoring resources, and starts, stops and
 * recycles sites and application pools. Most remote work goes through WMI in
 * root\WebAdministration via CreateManagementScope. Any user-supplied name goes into WQL only
 * after SanitizeWmiQueryValue has checked and escaped it. FTP site state and control go through
 * remote PowerShell instead. GetInternetInformationService gathers pools, sites and log totals
 * into one result, and GetApplicationPoolsAndsites waits for it under a deadline;
 * CreateIISResources then maps each pool and site state to a status and folds failures into one
 * parent IIS resource. Certificate bindings are read by reflection from a runtime-loaded IIS
 * administration assembly and checked against certificates keyed by thumbprint, while remote
 * registry and UNC access find, size and prune the log files.
 */
using Microsoft.Win32;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// Its only static state is the shared logger; every method gets the server, names or objects it
/// works on as arguments.
/// </summary>
public static class IisHelper
{
    /// <summary>
    /// Gets the logger instance for this class.
    /// </summary>
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("IisHelper");

    #region Application pools


    /// <summary>
    /// Sanitizes a value for use in IIS queries.
    /// </summary>
    /// <param name="value">The value to sanitize.</param>
    /// <returns>The sanitized value.</returns>
    private static string SanitizeWmiQueryValue(string value)
    {
        // Null, empty or whitespace-only input throws before any pattern check or escaping runs.
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException("Value cannot be null or empty.", nameof(value));
        }

        // Trimming comes first, so the pattern scan, the 255 limit and the returned string all see
        // the value without outer whitespace; " MyPool " becomes "MyPool".
        string sanitized = value.Trim();

        // Check for critical dangerous patterns that indicate injection attempts.
        string[] criticalPatterns =
        [
              @"'.*'.*OR",         // Classic SQL injection
            @"'.*'.*AND",
            @"'.*'.*UNION",
            @"'.*'.*SELECT",
            @"'.*'.*INSERT",
            @"'.*'.*UPDATE",
            @"'.*'.*DELETE",
            @"'.*'.*DROP",
            @"'.*'.*EXEC",
            @"'.*'.*;",          // Statement terminator after quote
            @"'.*'.*--",         // SQL comment after quote
            @"'.*'.*\/\*",       // Block comment after quote
            @"[;&|`$]",          // Shell injection characters
            @"[\x00-\x1F\x7F-\x9F]" // Control characters
        ];

        // Any one matching pattern rejects the whole value, and case is ignored. The quote
        // patterns need two single quotes followed by a keyword or symbol, so a name like "it's"
        // passes and is escaped later, while "'a' or 'b'" is rejected. The character-class
        // patterns reject a single ;, &, |, backtick or $ anywhere, plus control characters.
        if (criticalPatterns.Any(pattern =>
            System.Text.RegularExpressions.Regex.IsMatch(sanitized, pattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
        {
            // The exception is logged before it is thrown, so a blocked value leaves an error in
            // the log even when a caller catches the ArgumentException and carries on.
            ArgumentException ex = new(
                  $"Value contains dangerous patterns and cannot be used in WMI queries: {value}", nameof(value));
            _log.Error("Potentially dangerous WMI value detected and blocked", ex);
            throw ex;
        }

        // Check for excessively long values that might cause issues.
        if (sanitized.Length > 255)
        {
            // The limit applies to the trimmed length before escaping, so a 255-character name
            // containing quotes passes even though the escaped text placed in the query is longer.
            throw new ArgumentException($"Value exceeds maximum length of 255 characters: {sanitized.Length}", nameof(value));
        }

        // Escape backslashes and single quotes (WQL uses backslash escaping in string literals).
        sanitized = sanitized.Replace("\\", "\\\\").Replace("'", "\\'");

        // The escaped result has backslashes doubled before quotes are escaped. In the other
        // order, the backslash placed in front of each quote would be doubled as well. Input a'b
        // becomes a\'b and input a\b becomes a\\b.
        return sanitized;
    }


    /// <summary>
    /// Returns HTTPS bindings grouped by certificate thumbprint, with keys compared without case.
    /// The dictionary is never null. It stays empty when the group has binding monitoring off or
    /// when the IIS administration assembly or its ServerManager type cannot be found. If
    /// collection throws, the caller gets whatever was added before the failure. Bindings without a
    /// certificate hash are grouped under the empty-string key.
    /// </summary>
    public static Dictionary<string, List<IISCertificateBinding>> GetIISCertificateBindings(GroupConfiguration group, Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificatesByThumbprint)
    {
        Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint = new(StringComparer.OrdinalIgnoreCase);

        // Checked first so that no assembly load or reflection happens when binding monitoring is
        // switched off for the group.
        if (!group.CertificateUsage.MonitorIISCertificateBindings)
        {
            return bindingsByThumbprint;
        }

        try
        {
            // Try to get IIS ServerManager - this is an optional dependency
            Assembly iisAssembly = null;
            try
            {
                // Loaded by name at run time, so the agent has no build-time dependency on the IIS
                // administration library. On a server without it, the load throws
                // FileNotFoundException, which is handled just below as a normal outcome rather
                // than an error.
                iisAssembly = Assembly.Load("Microsoft.Web.Administration");
            }
            catch (FileNotFoundException)
            {
                // IIS assembly not found - this is expected if IIS is not installed
                LogDebug("IIS binding monitoring enabled but Microsoft.Web.Administration assembly could not be loaded - IIS may not be installed or the assembly is not available");
                return bindingsByThumbprint;
            }

            // ServerManager is found by its full type name, and from here on it and everything it
            // returns is used only through reflection as object and IEnumerable.
            Type serverManagerType = iisAssembly?.GetType("Microsoft.Web.Administration.ServerManager");

            if (serverManagerType == null)
            {
                LogDebug("IIS binding monitoring enabled but ServerManager type not found in Microsoft.Web.Administration assembly");
                return bindingsByThumbprint;
            }

            // Fills bindingsByThumbprint in place. An exception while walking the sites leaves the
            // entries already added, and the catches below still return that dictionary.
            CollectIISBindings(serverManagerType, certificatesByThumbprint, bindingsByThumbprint);

            // Log the number of collected IIS bindings in debug mode.
            if (DebugFlag.DebugMode)
            {
                // The first number is the total length of all lists and the second is the number
                // of keys. The empty-string key for bindings without a certificate counts as one
                // of the certificates here.
                _log.DebugFormat("Collected {0} IIS HTTPS bindings across {1} certificates",
                                 bindingsByThumbprint.Sum(kvp => kvp.Value.Count), bindingsByThumbprint.Count);
            }

            return bindingsByThumbprint;
        }
        catch (FileNotFoundException)
        {
            // IIS assembly not found - this is expected on servers without IIS
            LogDebug("IIS binding monitoring enabled but IIS (Microsoft.Web.Administration) is not installed");
            // Also catches a FileNotFoundException raised after the load step and treats it the
            // same as a missing assembly, at debug level only.
            return bindingsByThumbprint;
        }
        catch (Exception ex)
        {
            // Any other failure is logged as an error and does not propagate, so certificate
            // monitoring carries on without binding data.
            _log.Error("Error collecting IIS certificate bindings", ex);
            return bindingsByThumbprint;
        }
    }

    /// <summary>
    /// Collects IIS HTTPS certificate bindings and maps them to certificates.
    /// </summary>
    private static void CollectIISBindings(Type serverManagerType, Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificatesByThumbprint, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
    {
        // Create an instance of Microsoft.Web.Administration.ServerManager.
        object serverManager = Activator.CreateInstance(serverManagerType);

        // Access the Sites collection and iterate through all websites.
        using ((IDisposable)serverManager)
        {
            // The ServerManager instance is disposed by the surrounding using block once all sites
            // have been read. Every member is read with InvokeMember, so a member missing from the
            // loaded assembly shows up as a reflection exception at run time rather than at build
            // time.
            object sites = serverManagerType.InvokeMember("Sites",
                                                       BindingFlags.GetProperty,
                                                       null,
                                                       serverManager,
                                                       null);

            // Every site is handed the same two dictionaries, so all sites add to one shared
            // result.
            foreach (object site in (IEnumerable)sites)
            {
                ProcessSiteBindings(site, certificatesByThumbprint, bindingsByThumbprint);
            }
        }
    }

    /// <summary>
    /// Processes bindings for a single IIS site.
    /// </summary>
    private static void ProcessSiteBindings(object site, Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificatesByThumbprint, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
    {
        // Name and Id are read once per site and copied onto every binding record built for it;
        // the Id is unboxed as a long and stored later as its decimal string.
        string siteName = (string)site.GetType().InvokeMember("Name",
                                                                BindingFlags.GetProperty,
                                                                null,
                                                                site,
                                                                null);
        long siteId = (long)site.GetType().InvokeMember("Id",
                                                        BindingFlags.GetProperty,
                                                        null,
                                                        site,
                                                        null);

        // Get the Bindings collection for this site.
        object bindingsCollection = site.GetType().InvokeMember("Bindings",
                                                               BindingFlags.GetProperty,
                                                               null,
                                                               site,
                                                               null);

        // Iterate through all bindings for this site.
        foreach (object binding in (IEnumerable)bindingsCollection)
        {
            // Only HTTPS bindings carry certificates.
            string protocol = (string)binding.GetType().InvokeMember("Protocol",
                                                                     BindingFlags.GetProperty,
                                                                     null,
                                                                     binding,
                                                                     null);

            // The comparison is ordinal and case-sensitive, so only a protocol reported exactly as
            // "https" goes on; http, ftp and other bindings are skipped without producing a
            // record.
            if (protocol != "https")
            {
                continue;
            }

            // Only HTTPS bindings reach this point, so every record in the result describes a
            // certificate slot, whether filled or empty.
            ProcessHttpsBinding(binding, siteName, siteId, certificatesByThumbprint, bindingsByThumbprint);
        }
    }

    /// <summary>
    /// Processes a single HTTPS binding and adds it to the appropriate certificate.
    /// </summary>
    private static void ProcessHttpsBinding(object binding, string siteName, long siteId, Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificatesByThumbprint, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
    {
        // CertificateHash holds the raw hash bytes stored on the binding; null or zero length
        // means no certificate is attached to it.
        byte[] certificateHash = (byte[])binding.GetType().InvokeMember("CertificateHash",
                                                                        BindingFlags.GetProperty,
                                                                        null,
                                                                        binding,
                                                                        null);

        // A binding with no hash still gets a record. It is stored under the empty-string key and
        // already marked Missing, so it is not dropped from the report.
        if (certificateHash == null || certificateHash.Length == 0)
        {
            // No SSL certificate assigned yet - track as orphaned
            AddOrphanedBinding(binding, siteName, siteId, bindingsByThumbprint);
            return;
        }

        // BitConverter gives upper-case hex pairs joined by dashes, and removing the dashes gives
        // the thumbprint text. For example, bytes 0x0A and 0xBC become "0A-BC" and then "0ABC".
        // This string is both the lookup key into certificatesByThumbprint and the key in the
        // result.
        string? thumbprint = BitConverter.ToString(certificateHash).Replace("-", "")!;
        // The record is built first and then annotated by ValidateCertificateMatch, which sets its
        // match fields in place before it is stored.
        Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding iisBinding = CreateIISBinding(binding, siteName, siteId);

        // Validate this binding against the certificate.
        ValidateCertificateMatch(iisBinding, thumbprint, certificatesByThumbprint);

        // Add binding to the result dictionary.
        AddBindingToDictionary(iisBinding, thumbprint, bindingsByThumbprint);
    }

    /// <summary>
    /// Adds an orphaned binding (no certificate assigned) to the results.
    /// This ensures HTTPS bindings without certificates are visible for monitoring.
    /// </summary>
    private static void AddOrphanedBinding(object binding, string siteName, long siteId, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
    {
        // Use special marker "" (empty string) for bindings without a certificate.
        const string orphanedThumbprintKey = "";

        // Uses the same field reads as CreateIISBinding, plus fixed match fields. HostnameMatches
        // false and MatchType Missing are the same values ValidateCertificateMatch sets for an
        // unknown thumbprint, but here the reason says no certificate is configured. Port falls
        // back to 443 and IPAddress to "*" when EndPoint is null, and the lowest bit of SslFlags
        // sets UsesSNI.
        IISCertificateBinding iisBinding = new()
        {
            SiteName = siteName,
            SiteId = siteId.ToString(),  // Convert to string
            Hostname = (string)binding.GetType().InvokeMember("Host",
                                                               BindingFlags.GetProperty,
                                                               null,
                                                               binding,
                                                               null) ?? string.Empty,
            Port = (int)((object)binding.GetType().InvokeMember("EndPoint",
                                                                BindingFlags.GetProperty,
                                                                null,
                                                                  binding,
                                                                  null)?.GetType().InvokeMember("Port",
                                                                                                      BindingFlags.GetProperty,
                                                                                                      null,
                                                                                                      binding.GetType().InvokeMember("EndPoint",
                                                                                                                                 BindingFlags.GetProperty,
                                                                                                                                 null,
                                                                                                                                 binding,
                                                                                                                                 null),
                                                                                                      null) ?? 443),
            IPAddress = (string)(binding.GetType().InvokeMember("EndPoint",
                                                                BindingFlags.GetProperty,
                                                                null,
                                                                  binding,
                                                                  null)?.GetType().InvokeMember("Address",
                                                                                                      BindingFlags.GetProperty,
                                                                                                      null,
                                                                                                      binding.GetType().InvokeMember("EndPoint",
                                                                                                                                    BindingFlags.GetProperty,
                                                                                                                                    null,
                                                                                                                                    binding,
                                                                                                                                    null),
                                                                                                      null)?.ToString() ?? "*"),
            UsesSNI = ((int)binding.GetType().InvokeMember("SslFlags",
                                                    BindingFlags.GetProperty,
                                                    null,
                                                    binding,
                                                    null) & 1) == 1,
            HostnameMatches = false,
            MatchType = "Missing",
            MismatchReason = "No certificate configured for this HTTPS binding"
        };

        // Add to orphaned bindings list.
        if (!bindingsByThumbprint.ContainsKey(orphanedThumbprintKey))
        {
            // The list for the empty key is created on first use; later bindings without
            // certificates append to it.
            bindingsByThumbprint[orphanedThumbprintKey] = [];
        }

        // All HTTPS bindings without certificates, from any site, share this one list.
        bindingsByThumbprint[orphanedThumbprintKey].Add(iisBinding);
    }

    /// <summary>
    /// Creates an IISCertificateBinding from an IIS binding object.
    /// </summary>
    private static IISCertificateBinding CreateIISBinding(object binding, string siteName, long siteId)
    {
        // EndPoint is read twice per field, once to test for null and once as the target of the
        // Port or Address read. A null EndPoint gives port 443 and address "*"; otherwise the
        // endpoint's port and the ToString text of its address are used. A null Host becomes an
        // empty string, which ValidateHostnameMatch treats as a binding without a host header. The
        // match fields keep their defaults until the validator fills them in.
        return new IISCertificateBinding
        {
            SiteName = siteName,
            SiteId = siteId.ToString(),  // Convert to string
            Hostname = (string)binding.GetType().InvokeMember("Host",
                                                               BindingFlags.GetProperty,
                                                               null,
                                                               binding,
                                                               null) ?? string.Empty,
            Port = (int)((object)binding.GetType().InvokeMember("EndPoint",
                                                                BindingFlags.GetProperty,
                                                                null,
                                                                binding,
                                                                null)?.GetType().InvokeMember("Port",
                                                                                         BindingFlags.GetProperty,
                                                                                         null,
                                                                                         binding.GetType().InvokeMember("EndPoint",
                                                                                                                         BindingFlags.GetProperty,
                                                                                                                         null,
                                                                                                                         binding,
                                                                                                                         null),
                                                                                         null) ?? 443),
            IPAddress = (string)(binding.GetType().InvokeMember("EndPoint",
                                                                BindingFlags.GetProperty,
                                                                null,
                                                                binding,
                                                                null)?.GetType().InvokeMember("Address",
                                                                                         BindingFlags.GetProperty,
                                                                                         null,
                                                                                         binding.GetType().InvokeMember("EndPoint",
                                                                                                                         BindingFlags.GetProperty,
                                                                                                                         null,
                                                                                                                         binding,
                                                                                                                         null),
                                                                                         null)?.ToString() ?? "*"),
            UsesSNI = ((int)binding.GetType().InvokeMember("SslFlags",
                                                    BindingFlags.GetProperty,
                                                    null,
                                                    binding,
                                                    null) & 1) == 1
        };
    }

    /// <summary>
    /// Validates the hostname against the certificate and amends the binding with match information.
    /// </summary>
    private static void ValidateCertificateMatch(IISCertificateBinding iisBinding, string thumbprint, Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificatesByThumbprint)
    {
        // The key is the thumbprint text built from the binding hash; whether case matters here
        // depends on the comparer the caller gave certificatesByThumbprint.
        if (certificatesByThumbprint.TryGetValue(thumbprint, out Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate? cert))
        {
            // When the certificate is found, ValidateHostnameMatch runs the host checks, and every
            // path through it sets HostnameMatches and MatchType.
            ValidateHostnameMatch(iisBinding, cert);
        }
        else
        {
            // When it is not found, the binding points at a certificate absent from the
            // dictionary. It is recorded as Missing with the thumbprint in the reason, and
            // IsWildcardMatch keeps whatever value it had.
            iisBinding.HostnameMatches = false;
            iisBinding.MatchType = "Missing";
            iisBinding.MismatchReason = $"Certificate with thumbprint {thumbprint} not found in certificate store";
        }
    }

    /// <summary>
    /// Adds a binding to the bindings dictionary, creating the list if needed.
    /// </summary>
    private static void AddBindingToDictionary(IISCertificateBinding iisBinding, string thumbprint, Dictionary<string, List<IISCertificateBinding>> bindingsByThumbprint)
    {
        // The list for a thumbprint is created on first use, so bindings of the same certificate
        // across several sites end up in one list.
        if (!bindingsByThumbprint.ContainsKey(thumbprint))
        {
            bindingsByThumbprint[thumbprint] = [];
        }

        bindingsByThumbprint[thumbprint].Add(iisBinding);
    }

    /// <summary>
    /// Validates the hostname in the binding against the certificate's subject and SANs.
    /// </summary>
    private static void ValidateHostnameMatch(IISCertificateBinding binding, Models.Data.Certificate cert)
    {
        // The host is lower-cased once so the exact subject comparison, which uses ==, ignores
        // case. The SAN and wildcard checks also compare without case on their own.
        string? hostname = binding.Hostname?.ToLowerInvariant() ?? string.Empty;

        // Null or empty hostname = No Host Header Required
        if (string.IsNullOrEmpty(hostname))
        {
            // A binding without a host header answers for any name on its IP and port, so it
            // counts as a match and no certificate names are compared.
            SetNoHostHeaderMatch(binding);
            return;
        }

        // Checks run in a fixed order and stop at the first hit: exact subject, exact SAN,
        // wildcard subject, then wildcard SAN. A host that is both an exact SAN and covered by a
        // wildcard subject is therefore reported as SAN, not Wildcard.
        string subject = cert.SubjectSimpleName?.ToLowerInvariant() ?? string.Empty;

        // Check 1: Exact match with Subject
        if (TryExactMatch(binding, hostname, subject))
        {
            return;
        }

        // Check 2: Match against SANs
        if (TrySANMatch(binding, hostname, cert.SubjectAlternativeNames))
        {
            return;
        }

        // Check 3: Wildcard match with Subject
        if (TryWildcardSubjectMatch(binding, hostname, subject))
        {
            return;
        }

        // Check 4: Wildcard match with SANs
        if (TryWildcardSANMatch(binding, hostname, cert.SubjectAlternativeNames))
        {
            return;
        }

        // No match found - this is a hostname mismatch.
        SetMismatch(binding, hostname, subject, cert.SubjectAlternativeNames);
    }

    /// <summary>
    /// Sets the binding to indicate no host header is required.
    /// </summary>
    private static void SetNoHostHeaderMatch(IISCertificateBinding binding)
    {
        // Sets only the three match fields and leaves MismatchReason as it was.
        binding.HostnameMatches = true;
        binding.MatchType = "NoHostHeader";
        binding.IsWildcardMatch = false;
    }

    /// <summary>
    /// Attempts to find an exact match between hostname and subject.
    /// </summary>
    private static bool TryExactMatch(IISCertificateBinding binding, string hostname, string subject)
    {
        // Both sides are already lower-case, so plain equality is enough. A wildcard subject such
        // as *.example.com never equals a real host name and is left to the wildcard check.
        if (subject == hostname)
        {
            binding.HostnameMatches = true;
            binding.MatchType = "Exact";
            binding.IsWildcardMatch = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Attempts to find a match between hostname and subject alternative names.
    /// </summary>
    private static bool TrySANMatch(IISCertificateBinding binding, string hostname, List<string>? sans)
    {
        if (sans != null && sans.Any(san => san.Equals(hostname, StringComparison.OrdinalIgnoreCase)))
        {
            binding.HostnameMatches = true;
            binding.MatchType = "SAN";
            binding.IsWildcardMatch = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Attempts to find a wildcard match between hostname and subject.
    /// </summary>
    private static bool TryWildcardSubjectMatch(IISCertificateBinding binding, string hostname, string subject)
    {
        // Only a subject starting with "*." counts as a wildcard. Those two characters are removed
        // to get the domain the host's first label must sit in, so "*.example.com" gives
        // "example.com".
        if (subject.StartsWith("*.", StringComparison.OrdinalIgnoreCase))
        {
            string wildcardDomain = subject.Substring(2);
            if (IsValidWildcardMatch(hostname, wildcardDomain))
            {
                binding.HostnameMatches = true;
                binding.MatchType = "Wildcard";
                binding.IsWildcardMatch = true;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Attempts to find a wildcard match between hostname and subject alternative names.
    /// </summary>
    private static bool TryWildcardSANMatch(IISCertificateBinding binding, string hostname, List<string>? sans)
    {
        // Without a SAN list nothing is tested here, and since the earlier checks have failed, the
        // caller goes on to SetMismatch.
        if (sans == null)
        {
            return false;
        }

        // The first wildcard SAN whose domain covers the host wins; which SAN matched is not
        // recorded, only that a wildcard did.
        string? wildcardSAN = sans.Where(san => san.StartsWith("*.", StringComparison.OrdinalIgnoreCase))
                                  .FirstOrDefault(san => IsValidWildcardMatch(hostname, san.Substring(2)));

        if (wildcardSAN != null)
        {
            binding.HostnameMatches = true;
            binding.MatchType = "Wildcard";
            binding.IsWildcardMatch = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if hostname matches wildcard domain pattern (single-level only).
    /// </summary>
    private static bool IsValidWildcardMatch(string hostname, string wildcardDomain)
    {
        return hostname.EndsWith("." + wildcardDomain, StringComparison.OrdinalIgnoreCase) &&
                   hostname.IndexOf('.') == hostname.Length - wildcardDomain.Length - 1;
    }

    /// <summary>
    /// Sets the binding to indicate a mismatch with details about what the certificate covers.
    /// </summary>
    private static void SetMismatch(IISCertificateBinding binding, string hostname, string subject, List<string>? sans)
    {
        // The reason names the lower-cased host and subject, and it adds the SAN count only when
        // the list has entries. For example: "Hostname 'shop.example.com' does not match
        // certificate subject 'example.com' or any of 2 Subject Alternative Name(s)".
        binding.HostnameMatches = false;
        binding.MatchType = "Mismatch";
        binding.IsWildcardMatch = false;

        // Build informative mismatch message.
        binding.MismatchReason = $"Hostname '{hostname}' does not match certificate subject '{subject}'";
        if (sans != null && sans.Count > 0)
        {
            binding.MismatchReason += $" or any of {sans.Count} Subject Alternative Name(s)";
        }
    }

    /// <summary>
    /// Waits for the background IIS collection, returns its lists through the out parameters and
    /// records the outcome on windowsServer.IIS. All three lists are assigned empty at the start,
    /// so callers get non-null lists on every path, including timeout and failure. ftpSites is a
    /// filtered copy, and WebSites still holds the FTP sites as well.
    /// </summary>
    internal static void GetApplicationPoolsAndsites(Task<InternetInformationServiceDetails> iisTask, WindowsServerEntry windowsServer, DateTime startTime, out List<IISApplicationPool> appPools, out List<IISWebsite> WebSites, out List<IISWebsite> ftpSites)
    {
        appPools = new List<IISApplicationPool>();
        WebSites = new List<IISWebsite>();
        ftpSites = new List<IISWebsite>();

        // In case the old version of the config mode appears.
        if (windowsServer.IIS == null)
        {
            // Creates the IIS holder when it is missing, so every later line can write Status and
            // LogText without a null check.
            windowsServer.IIS = new Models.Data.IIS();
        }

        try
        {
            // Marked Active up front. Each failure branch below overwrites it with Unavailable, so
            // reaching the end with Active still set means the collection succeeded.
            windowsServer.IIS.Status = (int)ResourceStatusCode.Active;

            // Calculate timeout based on startTime.
            int timeoutMs = WorkerItemsHelper.GetTaskTimeoutFromStartTime(startTime, out string details, out int elapsedMs);

            // The wait length comes from WorkerItemsHelper based on startTime, and the details
            // text goes into the timeout message. Wait returns false on timeout without cancelling
            // the task, so the collection may still finish later, but its result is not used here.
            if (!iisTask.Wait(timeoutMs))
            {
                System.TimeoutException timeoutEx = new(details);
                _log.Error($"Timeout Error. Cannot retrieve details for Application Pools/Sites from IIS server: {windowsServer.Name}. {details}, Elapsed time {elapsedMs}'ms'.");

                // On timeout, one placeholder pool and one placeholder site carry the
                // TimeoutException, so the resource builders have an entry that reports the
                // failure; no FTP placeholder is added.
                appPools.Add(new IISApplicationPool() { Name = "IIS - Application pool", Exception = timeoutEx });
                WebSites.Add(new IISWebsite() { Name = "IIS - WebSite", Exception = timeoutEx });
                windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
                windowsServer.IIS.LogText = $"Cannot retrieve IIS resources for: {windowsServer.Name}, {details} Elapsed time {elapsedMs}'ms'.";
            }
            else if (iisTask.Exception == null)
            {
                // Result is read only after Wait has returned true and the task has no exception,
                // so reading it does not block.
                InternetInformationServiceDetails iisResult = iisTask.Result;

                // A completed task with a null result counts as a failure: the out lists stay
                // empty and IIS becomes Unavailable.
                if (iisResult == null)
                {
                    string errorText = $"IIS monitoring task returned no data for server '{windowsServer.Name}' ({windowsServer.Address}).";
                    _log.Error(errorText);

                    windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
                    windowsServer.IIS.LogText = errorText;
                }
                else
                {
                    // Null lists from the collector become empty lists, and the FTP sites are
                    // picked out of the full site list by their IsFTP flag.
                    appPools = iisResult.ApplicationPools ?? new List<IISApplicationPool>();
                    WebSites = iisResult.WebSites ?? new List<IISWebsite>();
                    ftpSites = WebSites.Where(f => f.IsFTP).ToList();

                    // Log any exception propagated from GetInternetInformationService even when Exception is null.
                    if (iisResult.Exception != null)
                    {
                        // GetInternetInformationService catches its own errors and stores them on
                        // the result instead of faulting the task. A partial collection therefore
                        // arrives here as a successful task with Exception set, and any lists it
                        // did gather are still returned.
                        _log.Error($"IIS monitoring task completed with an inner exception for server '{windowsServer.Name}' ({windowsServer.Address}).", iisResult.Exception);
                        windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
                        windowsServer.IIS.LogText = $"Cannot retrieve IIS service details: {iisResult.Exception.Message}";
                    }
                }
            }
            else
            {
                throw iisTask.Exception; // Will be caught by outer catch.
            }
        }
        catch (Exception ex)
        {
            // Catches the AggregateException that a faulted task raises, either from Wait or from
            // the rethrow above, and anything else thrown in the try; IIS is then marked
            // Unavailable with the message in its log text.
            _log.Error($"Cannot retrieve details about the Application Pools from the IIS Server: {windowsServer.Name}, Address: {windowsServer.Address}", ex);

            // Name is cleared only on this path; the timeout and missing-result branches keep it.
            windowsServer.IIS.Name = string.Empty;
            windowsServer.IIS.Status = (int)ResourceStatusCode.Unavailable;
            windowsServer.IIS.LogText = $"There is a problem to access the IIS service on Server: {ex.Message}";
        }
    }
    #endregion

    /// <summary>
    /// Gets the IIS performance.
    /// </summary>
    /// <param name="address">The localhost.</param>
    /// <returns></returns>
    internal static Models.Data.IISUsage GetIISPerformance(string address)
    {
        Task<IEnumerable<Models.Query.W3SVC_WebService>> W3SVC_WebService = null;
        Task<IEnumerable<Models.Query.NETCLRExceptions>> NETCLRExceptions = null;
        Task<IEnumerable<Models.Query.NETCLRMemory>> NETCLRMemory = null;
        Task<IEnumerable<Models.Query.ASPNETApplications>> ASPNETApplications = null;

        // A fresh usage object; the counters of any query that returns no row keep their default
        // values.
        Models.Data.IISUsage iISUsage = new();

        try
        {
            // All four queries go to root\cimv2 on the given address. Each query filters on one
            // instance name of its performance class (_Total, _Global_ or __Total__), and only the
            // first returned row is used.
            VALRITO.Libraries.Cloned.ORMi.WMIHelper wmi = new(@"root\cimv2", address, AuthenticationLevel.Default);

            W3SVC_WebService = wmi.QueryAsync<Models.Query.W3SVC_WebService>(@"SELECT Name, BytesReceivedPersec, BytesSentPersec, CurrentConnections FROM Win32_PerfFormattedData_W3SVC_WebService WHERE Name='_Total'");
            NETCLRExceptions = wmi.QueryAsync<Models.Query.NETCLRExceptions>(@"SELECT Name, NumberofExcepsThrown, NumberofExcepsThrownPersec FROM Win32_PerfFormattedData_NETFramework_NETCLRExceptions WHERE Name = '_Global_'");
            NETCLRMemory = wmi.QueryAsync<Models.Query.NETCLRMemory>(@"SELECT Name, PercentTimeInGC FROM Win32_PerfFormattedData_NETFramework_NETCLRMemory WHERE Name = '_Global_'");
            ASPNETApplications = wmi.QueryAsync<Models.Query.ASPNETApplications>(@"SELECT Name, RequestsPerSec, RequestsInApplicationQueue, ErrorsUnhandledDuringExecution, ErrorsTotalPerSec FROM Win32_PerfFormattedData_ASPNET_ASPNETApplications WHERE Name = '__Total__'");

            Task.WhenAll(new List<Task>() { Task.Run(() => { return W3SVC_WebService; }),
                                            Task.Run(() => { return NETCLRExceptions; }),
                                            Task.Run(() => { return NETCLRMemory; }),
                                            Task.Run(() => { return ASPNETApplications; }) } );

            // Reading Result blocks until that query's task ends, and a faulted query throws
            // AggregateException here, which the catch below wraps. A null or empty result leaves
            // the matching usage fields unchanged.
            var w3svcRow = W3SVC_WebService.Result?.FirstOrDefault();
            if (w3svcRow != null)
            {
                iISUsage.BytesSentPerSec  = w3svcRow.BytesSentPerSec;
                iISUsage.BytesReceivedPerSec = w3svcRow.BytesReceivedPerSec;
                iISUsage.CurrentConnections = w3svcRow.CurrentConnections;
            }

            // The ASP.NET row fills four fields at once; they keep their defaults when no row came
            // back.
            var aspNetRow = ASPNETApplications.Result?.FirstOrDefault();
            if (aspNetRow != null)
            {
                iISUsage.ErrorsTotalPerSec  = aspNetRow.ErrorsTotalPerSec;
                iISUsage.ErrorsUnhandledDuringExecution = aspNetRow.ErrorsUnhandledDuringExecution;
                iISUsage.RequestsInApplicationQueue = aspNetRow.RequestsInApplicationQueue;
                iISUsage.RequestsPerSec = aspNetRow.RequestsPerSec;
            }

            // Only PercentTimeInGC is taken from the CLR memory row.
            var memoryRow = NETCLRMemory.Result?.FirstOrDefault();
            if (memoryRow != null)
            {
                iISUsage.PercentTimeInGC = memoryRow.PercentTimeInGC;
            }

            // Both exception counters come from the same CLR exceptions row, so they are set
            // together or not at all.
            var exceptionsRow = NETCLRExceptions.Result?.FirstOrDefault();
            if (exceptionsRow != null)
            {
                iISUsage.NumberOfExcepsThrown = exceptionsRow.NumberOfExcepsThrown;
                iISUsage.NumberOfExcepsThrownPerSec = exceptionsRow.NumberOfExcepsThrownPerSec;
            }
        }
        catch (Exception ex)
        {
            // Every failure, including a faulted query, is logged and rethrown as
            // InvalidOperationException naming the address, so callers see one exception type with
            // the cause inside.
            string text = $"Cannot fetch WMI information from server: {address}. Failed to retrieve IIS performance data.";
            _log.Error(text, ex);
            throw new InvalidOperationException(text, ex);
        }
        return iISUsage;
    }

    /// <summary>
    /// Creates the IIS resources.
    /// </summary>
    /// <param name="group">The group.</param>
    /// <param name="windowsServer">The windows server.</param>
    /// <param name="generalError">if set to <c>true</c> [general error].</param>
    /// <returns></returns>
    internal static List<Resource> CreateIISResources(GroupConfiguration group, WindowsServerEntry windowsServer, bool generalError)
    {
        // Starts as Active and takes the status and text recorded by GetApplicationPoolsAndsites
        // only when that status is something else; the stored int is cast straight to the contract
        // enum.
        Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode iisStatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Active;

        string logText = string.Empty;
        if (windowsServer.IIS.Status != (int)ResourceStatusCode.Active)
        {
            iisStatusCode = (Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode)windowsServer.IIS.Status;
            logText = windowsServer.IIS.LogText;
        }

        // The parent resource is built first because the child builders below may change its
        // status and log text while they run.
        Gallerel.Libraries.Contracts.DataContracts.Resource iisResource = new()
        {
            CategoryId = WindowsServerCategories.IIS,
            ApplicationId = windowsServer.ApplicationId,
            Name = "Internet Information Services (IIS)",
            Description = group.IISOptions.Description,
            StatusCode = iisStatusCode,
            LogText = logText
        };

        // This logic only applies to 'IIS is monitored'.
        // it does not kick in if IIS is not required on a Server Side.
        if (iisStatusCode != Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable)
        {
            // Log size limits apply only when IIS could be read; an Unavailable IIS keeps its own
            // status and text.
            if (group.IISOptions.LogFiles.Enabled)
            {
                long totalSizeToBeDeleted = windowsServer.IIS.LogTotalSizeBytes;
                // Limits are in megabytes and scaled to bytes: an ErrorLimit of 500 compares
                // against 500 × 1024 × 1024 = 524,288,000 bytes. The error test runs first, so a
                // size above both limits gives Error, and the warning test is only reached below
                // the error limit. Both tests are strict, so a size exactly equal to a limit does
                // not trip it.
                if ((totalSizeToBeDeleted) > (group.IISOptions.LogFiles.ErrorLimit * 1024d * 1024d))
                {
                    iisResource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                    iisResource.LogText = $"The total size of the IIS Logs are above the Error Monitoring threshold";
                }
                else
                {
                    if ((totalSizeToBeDeleted) > (group.IISOptions.LogFiles.WarningLimit * 1024d * 1024d))
                    {
                        iisResource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning;
                        iisResource.LogText = $"The total size of the IIS Logs are above the Warning Monitoring threshold";
                    }
                }
            }
        }

        List<Gallerel.Libraries.Contracts.DataContracts.Resource> result = new();

        // When generalError is true, no child resources are built and only the parent IIS resource
        // is returned.
        if (generalError == false)
        {
            // Create application pool resources.
            if (windowsServer.ApplicationPools != null)
            {
                // The parent resource is passed in so that a pool with an exception can turn it
                // Unavailable.
                List<Gallerel.Libraries.Contracts.DataContracts.Resource> appPoolResources = CreateApplicationPoolsResources(windowsServer, iisResource);
                result.AddRange(appPoolResources);
            }

            // Create web site resources.
            if (windowsServer.WebSites != null)
            {
                List<Gallerel.Libraries.Contracts.DataContracts.Resource> websiteResources = CreateWebSitesResources(windowsServer, iisResource);
                result.AddRange(websiteResources);
            }

            // Create ftp site resources.
            if (windowsServer.GetFtpSites() != null)
            {
                // GetFtpSites is called twice, once for this null test and again inside
                // CreateFTPSiteResources.
                List<Gallerel.Libraries.Contracts.DataContracts.Resource> ftpSiteResources = CreateFTPSiteResources(windowsServer, iisResource);
                result.AddRange(ftpSiteResources);
            }
        }

        // Check for a common error.
        PerformanceHelper.SetGeneralError(generalError, iisResource);

        // The parent is appended last, after the child builders and SetGeneralError have had their
        // chance to change it, so the list always ends with the IIS resource.
        result.Add(iisResource);
        return result;
    }

    /// <summary>
    /// Creates the FTP site resources.
    /// </summary>
    /// <param name="windowsServer">The windows server.</param>
    /// <param name="iisResource">The iis resource.</param>
    /// <returns></returns>
    private static List<Resource> CreateFTPSiteResources(WindowsServerEntry windowsServer, Gallerel.Libraries.Contracts.DataContracts.Resource iisResource)
    {
        // Builds one resource per FTP site returned by GetFtpSites. Each starts Active and is
        // downgraded by EvaluateState according to the site's state number.
        List<Gallerel.Libraries.Contracts.DataContracts.Resource> resources = [];

        foreach (var item in windowsServer.GetFtpSites())
        {
            Gallerel.Libraries.Contracts.DataContracts.Resource resource = new()
            {
                CategoryId = WindowsServerCategories.IISFtpSite,
                ApplicationId = windowsServer.ApplicationId,
                Name = item.Name
            };

            // Set the resource status based on the result of the IIS site state.
            if (item.HasException == true)
            {
                // An FTP site with an exception gets no resource of its own; the parent IIS
                // resource becomes Unavailable instead. LogText is written only while it is empty,
                // so the first such error wins, and any text already set from the IIS status is
                // kept.
                iisResource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable;
                if (string.IsNullOrEmpty(iisResource.LogText))
                {
                    iisResource.LogText = $"Cannot retrieve IIS - FTP Site Resource for {item.Name} Exception {item.Exception.Message}";
                }
            }
            else
            {
                string text = string.Empty;
                // The double cast converts the local status enum to the contract enum by number.
                // EvaluateState then keeps it Active for a started site or changes it.
                Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode status = (Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode)ResourceStatusCode.Active;
                EvaluateState(IISResourceType.FTPSITE, (IISResourceState)item.State, ref status, ref text);
                resource.StatusCode = status;
                resource.LogText = text;
                resources.Add(resource);
            }
        }

        return resources;
    }

    /// <summary>
    /// Creates the web sites resources.
    /// </summary>
    /// <param name="windowsServer">The windows server.</param>
    /// <param name="iisResource">The iis resource.</param>
    /// <returns></returns>
    private static List<Resource> CreateWebSitesResources(WindowsServerEntry windowsServer, Gallerel.Libraries.Contracts.DataContracts.Resource iisResource)
    {
        List<Gallerel.Libraries.Contracts.DataContracts.Resource> resources = [];

        // Only non-FTP entries are taken, because the site list also carries FTP sites, which
        // CreateFTPSiteResources reports. CreateIISResources calls this only when WebSites is set,
        // so the sequence here is not null.
        foreach (var item in windowsServer.WebSites?.Where(ws => !ws.IsFTP))
        {
            Gallerel.Libraries.Contracts.DataContracts.Resource resource = new()
            {
                CategoryId = WindowsServerCategories.IISWebSite,
                ApplicationId = windowsServer.ApplicationId,
                Name = item.Name
            };

            // Set the resource status based on the result of the IIS site state.
            if (item.HasException == true)
            {
                // Same rule as for FTP sites: a failed site adds no resource, marks the parent
                // Unavailable, and the first error text the parent receives is kept.
                iisResource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable;
                if (string.IsNullOrEmpty(iisResource.LogText))
                {
                    iisResource.LogText = $"Cannot retrieve IIS - WebSite Resource for {item.Name} Exception {item.Exception.Message}";
                }
            }
            else
            {
                string text = string.Empty;
                Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode status = (Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode)ResourceStatusCode.Active;
                EvaluateState(IISResourceType.WEBSITE, (IISResourceState)item.State, ref status, ref text);
                resource.StatusCode = status;
                resource.LogText = text;
                resources.Add(resource);
            }
        }

        return resources;
    }

    /// <summary>
    /// Creates the application pools resources.
    /// </summary>
    /// <param name="windowsServer">The windows server.</param>
    /// <param name="iisResource">The iis resource.</param>
    /// <returns></returns>
    private static List<Resource> CreateApplicationPoolsResources(WindowsServerEntry windowsServer, Gallerel.Libraries.Contracts.DataContracts.Resource iisResource)
    {
        List<Gallerel.Libraries.Contracts.DataContracts.Resource> resources = [];

        // No null check here; CreateIISResources calls this only when ApplicationPools is set.
        foreach (var item in windowsServer.ApplicationPools)
        {
            Gallerel.Libraries.Contracts.DataContracts.Resource resource = new()
            {
                CategoryId = WindowsServerCategories.IISApplicationPool,
                ApplicationId = windowsServer.ApplicationId,
                Name = item.Name
            };

            // Set the resource status based on the result of the IIS site state.
            if (item.HasException == true)
            {
                // A failed pool adds no resource and makes the parent Unavailable. Pools are
                // processed before sites and FTP sites, so a pool error supplies the parent's text
                // when it is still empty.
                iisResource.StatusCode = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable;
                if (string.IsNullOrEmpty(iisResource.LogText))
                {
                    iisResource.LogText = $"Cannot retrieve IIS Application pool.{item.Name}, Exception {item.Exception.Message}";
                }
            }
            else
            {
                string text = string.Empty;
                Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode status = (Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode)ResourceStatusCode.Active;

                EvaluateState(IISResourceType.APPLICATIONPOOL, (IISResourceState)item.State, ref status, ref text);
                resource.StatusCode = status;
                resource.LogText = text;
                resources.Add(resource);
            }
        }

        return resources;
    }

    /// <summary>
    /// Evaluates the state.
    /// </summary>
    /// <param name="siteType">Type of the site.</param>
    /// <param name="State">State of the Web Resource.</param>
    /// <param name="status">The status.</param>
    /// <param name="logText">The log text.</param>
    private static void EvaluateState(string siteType, IISResourceState State, ref Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode status, ref string logText )
    {
        // Changes status and logText only for states other than Started. Started, and any value
        // outside the listed cases, leave the Active status and empty text chosen by the caller.
        // Starting becomes a Warning; Stopped, Stopping and Unknown become Errors; Unavailable
        // stays Unavailable with a pointer to the diagnostics file.
        switch (State)
        {
            case IISResourceState.Started:
                break;

            case IISResourceState.Starting:
                status = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Warning;
                logText = $"{siteType} is starting";
                break;

            case IISResourceState.Stopped:
                status = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                logText = $"{siteType} is stopped";
                break;

            case IISResourceState.Stopping:
                status = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                logText = $"{siteType} is stopping";
                break;

            case IISResourceState.Unknown:
                status = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Error;
                logText = $"{siteType} state is unknown";
                break;

            // siteType carries the resource kind passed by the caller, not the item name, so this
            // message names the kind only.
            case IISResourceState.Unavailable:
                status = Gallerel.Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable;
                logText = $"There is a problem evaluating the state. Name: '{siteType}'. Please review the diagnostics file for additional information.";
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Creates the management scope.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    private static ManagementScope CreateManagementScope(string address, string path)
    {
        // Create ConnectionOptions with secure authentication and impersonation levels.
        ConnectionOptions secureOptions = new()
        {
            Impersonation = ImpersonationLevel.Impersonate,
            Authentication = AuthenticationLevel.PacketPrivacy // Maximum security for WMI connections.
        };

        // Use secure connection string construction with validation
        string connectionString;
        // SecurityValidationHelper combines the address and namespace path. A rejected input
        // arrives as ArgumentException and is rethrown as InvalidOperationException, so callers
        // that catch ArgumentException for bad names do not catch this one.
        try
        {
            connectionString = SecurityValidationHelper.ConstructSecureWmiConnectionString(address, path, nameof(address));
        }
        catch (ArgumentException ex)
        {
            string errorMessage = $"Security validation failed for WMI connection - Address: '{address}', Path: '{path}'. Exception: {ex.Message}";
            _log.Error(errorMessage, ex);
            throw new InvalidOperationException($"WMI connection denied for security reasons: {ex.Message}", ex);
        }

        // Create ManagementScope with validated connection string and secure options.
        ManagementScope scope = new(connectionString, secureOptions);

        // Connect is called here, so an unreachable host or a refused login fails in this method,
        // before any query is built on the scope.
        scope.Connect();
        return scope;
    }

    /// <summary>
    /// Gets the site web applications from an IIS web site.
    /// </summary>
    /// <param name="siteName">The name of the site.</param>
    /// <returns>List of IISWebApplication for the Site.</returns>
    public static List<IISWebApplication> GetIISWebApplications(WindowsServerEntry windowsServer, string siteName)
    {
        // Lists the applications of one site by querying the Application class in
        // root\WebAdministration. All arguments are checked before any connection is opened.
        if (windowsServer == null)
        {
            throw new ArgumentNullException(nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(windowsServer.Address))
        {
            throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(siteName))
        {
            throw new ArgumentException("Site name cannot be null or empty.", nameof(siteName));
        }

        List<IISWebApplication> results = [];

        // Only ArgumentException is caught, and it is rethrown after logging; connection and query
        // failures, including the InvalidOperationException from CreateManagementScope, propagate
        // unchanged.
        try
        {
            // Sanitize the site name to prevent WMI injection.
            string sanitizedSiteName = SanitizeWmiQueryValue(siteName);

            // A new scope is opened for each call, and the site name is matched inside the WQL
            // string in its escaped form.
            ManagementScope managementScope = CreateManagementScope(windowsServer.Address, @"root\WebAdministration");
            using ManagementObjectSearcher searcher = new(managementScope, new ObjectQuery($"SELECT * FROM Application WHERE SiteName = '{sanitizedSiteName}'"));
            using ManagementObjectCollection collection = searcher.Get();
            // Each object is disposed as soon as its two values are copied; a null Path or
            // ApplicationPool becomes an empty string through the interpolation.
            foreach (ManagementObject m in collection.Cast<ManagementObject>())
            {
                using (m)
                {
                    results.Add(new IISWebApplication()
                    {
                        Name = $"{m["Path"]}",
                        ApplicationPoolName = $"{m["ApplicationPool"]}"
                    });
                }
            }
        }
        catch (ArgumentException ex)
        {
            _log.Error($"Invalid site name for WMI query. Site name: {siteName}. Additional context: Site name validation or WMI query sanitization failed.", ex);
            throw;
        }

        return results;
    }

    /// <summary>
    /// Gets the web sites.
    /// </summary>
    /// <returns></returns>
    public static List<IISWebsite> GetIISWebsites(WindowsServerEntry windowsServer)
    {
        // Site listing takes no user text into its query, so nothing here needs escaping.
        if (windowsServer == null)
        {
            throw new ArgumentNullException(nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(windowsServer.Address))
        {
            throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));
        }

        List<IISWebsite> results = [];

        ObjectQuery query = new("SELECT * FROM Site");

        // The searcher is created inside the try and disposed in finally. If CreateManagementScope
        // throws, the searcher is still null and nothing is disposed.
        ManagementObjectSearcher searcher = null;
        try
        {
            searcher = new(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query);
            using ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject m in collection)
            {
                // ProcessWebsiteManagementObject catches its own errors, so a site that cannot be
                // read yields a record with an exception instead of ending the loop.
                IISWebsite website = ProcessWebsiteManagementObject(m, windowsServer);
                results.Add(website);
                // Disposed only after processing, because reading a web site's state calls
                // GetState on this same object.
                m?.Dispose();
            }
        }
        finally
        {
            searcher?.Dispose();
        }

        return results;
    }

    /// <summary>
    /// Processes a WMI ManagementObject for an IIS site and builds an <see cref="IISWebsite"/> model.
    /// </summary>
    private static IISWebsite ProcessWebsiteManagementObject(ManagementObject m, WindowsServerEntry windowsServer)
    {
        // The defaults describe a site that could not be read: name (unknown), port Unknown, not
        // FTP, and state 4, the value the state readers also return when the state is unknown.
        string name = "(unknown)";
        string port = "Unknown";
        bool isFtp = false;
        uint state = 4; // Default to Unknown.
        Exception capturedException = null;

        try
        {
            // Extract site name.
            name = ExtractWebsiteName(m);

            // Extract and parse bindings (port + protocol).
            (port, isFtp) = ExtractWebsiteBindingInfo(m, name, windowsServer.Address);

            // Get state using appropriate method based on site type.
            state = GetWebsiteState(m, windowsServer, name, isFtp);
        }
        catch (Exception ex)
        {
            // The steps run in order and stop at the first exception, so fields read before the
            // failure keep their values and the rest keep the defaults.
            capturedException = ex;
            _log.Warn($"Error reading site information for '{name}' on '{windowsServer.Address}': {ex.Message}", ex);
        }

        // A record is returned for every site. When any step failed, the exception is attached, so
        // later code can report that site as failing.
        IISWebsite website = new()
        {
            Name = name,
            State = state,
            Port = port,
            IsFTP = isFtp
        };

        if (capturedException != null)
        {
            // Any exception from the assignment itself is ignored, so the record is returned
            // either way.
            try { website.Exception = capturedException; } catch { }
        }

        return website;
    }

    /// <summary>
    /// Safely extracts the Name property from a WMI ManagementObject.
    /// </summary>
    private static string ExtractWebsiteName(ManagementObject m)
    {
        // A property that is missing or null gives "(unknown)", the same text used when the read
        // fails.
        return GetManagementPropertyValue(m, "Name")?.ToString() ?? "(unknown)";
    }

    /// <summary>
    /// Extracts and parses binding information from WMI Site Bindings.
    /// </summary>
    private static (string port, bool isFtp) ExtractWebsiteBindingInfo(ManagementObject m, string siteName, string serverAddress)
    {
        string port = "Unknown";
        bool isFtp = false;

        // Bindings arrives as an array of embedded objects. Anything else, including a missing
        // property, keeps the defaults: port Unknown, not FTP.
        ManagementBaseObject[] bindings = GetManagementPropertyValue(m, "Bindings") as ManagementBaseObject[];
        if (bindings != null && bindings.Length > 0)
        {
            try
            {
                // Only the first binding is examined, so a site with several bindings reports one
                // port, and it is treated as FTP only when that first binding is FTP.
                port = ParsePortFromBinding(bindings[0]);
                isFtp = IsFtpProtocol(bindings[0]);
            }
            catch (Exception bindingEx)
            {
                // A parse failure is logged as a warning and the defaults stand; it does not
                // attach an exception to the site.
                _log.WarnFormat("Failed to parse Bindings for site '{0}' on '{1}': {2}",
                                siteName, serverAddress, bindingEx.Message);
            }
        }

        return (port, isFtp);
    }

    /// <summary>
    /// Parses port from binding information string.
    /// </summary>
    private static string ParsePortFromBinding(ManagementBaseObject binding)
    {
        // The indexer throws for a property the object does not have; ExtractWebsiteBindingInfo
        // catches that and logs it.
        string bindingInfo = binding["BindingInformation"]?.ToString();
        if (!string.IsNullOrEmpty(bindingInfo))
        {
            string[] parts = bindingInfo.Split(':');
            if (parts.Length > 1)
            {
                return parts[1]; // Port is typically second part in "ipaddress:port:hostheader" format
            }
        }
        return "Unknown";
    }

    /// <summary>
    /// Determines if binding protocol is FTP.
    /// </summary>
    private static bool IsFtpProtocol(ManagementBaseObject binding)
    {
        string protocol = binding["Protocol"]?.ToString();
        // Compared without case, so ftp and FTP both count; a null protocol is not FTP.
        return string.Equals(protocol, "ftp", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets website state using appropriate method based on site type (FTP vs Web).
    /// </summary>
    private static uint GetWebsiteState(ManagementObject m, WindowsServerEntry windowsServer, string siteName, bool isFtp)
    {
        // FTP sites take the PowerShell path, which runs one remote script per site. Web sites
        // call GetState on the WMI object already in hand.
        if (isFtp)
        {
            // Use PowerShell-based IIS FTP State retrieval for FTP sites.
            return IIS_FTPGetState(windowsServer, siteName);
        }

        // Use WMI GetState method for regular web sites.
        return InvokeGetStateMethod(m, siteName, windowsServer.Address);
    }

    /// <summary>
    /// Invokes WMI GetState method and handles different return types.
    /// </summary>
    private static uint InvokeGetStateMethod(ManagementObject m, string siteName, string serverAddress)
    {
        try
        {
            // GetState is called without input parameters, and whatever comes back is passed to
            // ParseStateFromInvokeResult, which accepts both a plain number and an out-parameters
            // object.
            object ret = m.InvokeMethod("GetState", null);
            return ParseStateFromInvokeResult(ret);
        }
        catch (ManagementException wmiEx)
        {
            _log.WarnFormat("WMI GetState failed for site '{0}' on '{1}': {2}",
                            siteName, serverAddress, wmiEx.Message);
            // Every failure maps to 4, the unknown state, after a warning; the three catches
            // differ only in their log text.
            return 4; // Unknown
        }
        catch (COMException comEx)
        {
            _log.WarnFormat("COMException invoking GetState for site '{0}' on '{1}': {2}",
                            siteName, serverAddress, comEx.Message);
            return 4; // Unknown
        }
        catch (Exception invokeEx)
        {
            _log.WarnFormat("Unexpected error invoking GetState for site '{0}' on '{1}': {2}",
                            siteName, serverAddress, invokeEx.Message);
            return 4; // Unknown
        }
    }

    /// <summary>
    /// Parses site state from WMI method invocation result.
    /// Handles both scalar and complex ManagementBaseObject return types.
    /// </summary>
    private static uint ParseStateFromInvokeResult(object ret)
    {
        // Try parsing scalar return first.
        if (ret != null && uint.TryParse(ret.ToString(), out uint scalarState))
        {
            // A value whose text is a non-negative whole number is returned directly. The text of
            // a ManagementBaseObject does not parse as a number, so such an object falls through
            // to the ReturnValue read below.
            return scalarState;
        }

        // Try parsing ManagementBaseObject return.
        if (ret is ManagementBaseObject wmiObj)
        {
            // The case-insensitive property scan is tried first and the indexer second; if neither
            // yields a number, the method ends with 4.
            object retVal = GetManagementPropertyValue(wmiObj, "ReturnValue") ?? wmiObj["ReturnValue"];
            if (retVal != null && uint.TryParse(retVal.ToString(), out uint objectState))
            {
                return objectState;
            }
        }

        return 4; // Unknown state as fallback.
    }

    /// <summary>
    /// Get all Application pools in use by wsat. These includes the not being used pools also.
    /// </summary>
    /// <returns></returns>
    public static List<IISApplicationPool> GetIISApplicationPools(WindowsServerEntry windowsServer)
    {
        // Lists every pool with its name, state and 32-bit flag. Unlike the site listing, a
        // failure on any pool propagates to the caller and no list is returned.
        if (windowsServer == null)
        {
            throw new ArgumentNullException(nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(windowsServer.Address))
        {
            throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));
        }

        List<IISApplicationPool> results = [];

        ObjectQuery query = new("SELECT * FROM ApplicationPool");

        ManagementObjectSearcher searcher = null;
        try
        {
            searcher = new(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query);
            using ManagementObjectCollection collection = searcher.Get();
            foreach (ManagementObject m in collection.Cast<ManagementObject>())
            {
                try
                {
                    // Values are cast directly: Name must be present and non-null, GetState must
                    // return a uint, and Enable32BitAppOnWin64 must be a bool; any other value
                    // throws and ends the whole call.
                    results.Add(new IISApplicationPool() { Name = m["Name"].ToString(), State =
                        (uint)m.InvokeMethod("GetState", null), Is32BitMode =
                        (bool)m["Enable32BitAppOnWin64"]
                    });
                }
                finally
                {
                    // Each pool object is disposed in finally, even when reading it throws.
                    m?.Dispose();
                }
            }
        }
        finally
        {
            searcher?.Dispose();
        }

        return results;
    }

    /// <summary>
    /// Retrieves detailed IIS application pool configuration using WMI.
    /// </summary>
    /// <param name="windowsServer">The Windows server entry.</param>
    /// <param name="applicationPoolName">The IIS application pool name.</param>
    /// <returns>An <see cref="IisApplicationPoolDetailsModel" /> instance.</returns>
    /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="windowsServer" /> is <c>null</c>.</exception>
    /// <exception cref="System.ArgumentException">Thrown when <paramref name="windowsServer" /> or <paramref name="applicationPoolName" /> is invalid.</exception>
    /// <exception cref="System.InvalidOperationException">Thrown when WMI access fails or pool is missing.</exception>
    public static IisApplicationPoolDetailsModel GetApplicationPoolDetails(WindowsServerEntry windowsServer, string applicationPoolName)
    {
        // Gathers the full configuration of one pool: its summary from the pool list; its general,
        // process model, recycling and CPU settings from a filtered WMI query; and the
        // applications assigned to it. Argument errors, a pool that cannot be found and read
        // failures all surface as exceptions.
        if (windowsServer == null)
        {
            throw new ArgumentNullException(nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(windowsServer.Address))
        {
            throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(applicationPoolName))
        {
            throw new ArgumentException("Application pool name cannot be null or empty.", nameof(applicationPoolName));
        }

        // Escaping runs before the try, so a name that fails sanitizing throws ArgumentException
        // directly instead of being wrapped. The escaped form is used only inside WQL, while the
        // raw name is kept for matching and messages.
        string sanitizedPoolName = SanitizeWmiQueryValue(applicationPoolName);

        IisApplicationPoolDetailsModel details = new()
        {
            Applications = new List<ApplicationAssignment>()
        };

        try
        {
            // The full pool list is fetched first, over its own WMI connection, to confirm the
            // pool exists and to take its state and 32-bit flag.
            List<IISApplicationPool> pools = GetIISApplicationPools(windowsServer);

            // Matched against the raw name without case, so "defaultapppool" finds DefaultAppPool.
            details.Summary = pools.FirstOrDefault(pool => string.Equals(pool.Name, applicationPoolName, StringComparison.OrdinalIgnoreCase));
            if (details.Summary == null)
            {
                // The error lists at most 25 non-blank pool names, so the message stays bounded on
                // servers with many pools.
                string availablePoolNames = string.Join(", ", pools.Select(pool => pool.Name).Where(name => !string.IsNullOrWhiteSpace(name)).Take(25));
                string message = $"Cannot locate IIS application pool '{applicationPoolName}' on server '{windowsServer.Address}'. Available pools: {availablePoolNames}";
                _log.Error(message);
                throw new InvalidOperationException(message);
            }

            // A second scope is opened for the detailed queries and reused for the assignment
            // query further down.
            ManagementScope scope = CreateManagementScope(windowsServer.Address, @"root\WebAdministration");

            ObjectQuery poolQuery = new($"SELECT * FROM ApplicationPool WHERE Name = '{sanitizedPoolName}'");
            using ManagementObjectSearcher poolSearcher = new(scope, poolQuery);

            // Each matching object overwrites the four detail fields and is disposed in finally,
            // even when a builder throws.
            foreach (ManagementObject poolObject in poolSearcher.Get().Cast<ManagementObject>())
            {
                try
                {
                    // The ProcessModel, Recycling and Cpu values are embedded objects. The as
                    // casts give null when a value is null or of another type, and the matching
                    // builder then returns null for that section.
                    details.General = BuildApplicationPoolGeneralInfo(details.Summary, poolObject);
                    details.ProcessModel = BuildApplicationPoolProcessModelDetails(poolObject["ProcessModel"] as ManagementBaseObject);
                    details.Recycling = BuildApplicationPoolRecyclingDetails(poolObject["Recycling"] as ManagementBaseObject);
                    details.Cpu = BuildApplicationPoolCpuDetails(poolObject["Cpu"] as ManagementBaseObject);
                }
                catch (Exception exPoolInfo)
                {
                    // Any failure while building the sections becomes InvalidOperationException
                    // naming the pool and server. It passes through the outer catches unchanged,
                    // since they handle only ManagementException and UnauthorizedAccessException.
                    string text = $"Failed while reading IIS application pool configuration for '{applicationPoolName}' on server '{windowsServer.Address}'.";
                    _log.Error(text, exPoolInfo);
                    throw new InvalidOperationException(text, exPoolInfo);
                }
                finally
                {
                    poolObject?.Dispose();
                }
            }

            // General is set only inside the loop, so null here means the filtered query returned
            // nothing even though the pool list contained the name.
            if (details.General == null)
            {
                string message = $"Failed to retrieve IIS application pool configuration for '{applicationPoolName}' on server '{windowsServer.Address}'.";
                _log.Error(message);
                throw new InvalidOperationException(message);
            }

            try
            {
                // The assignment query reuses the scope and the escaped name, and its failures are
                // wrapped in the same way.
                details.Applications = GetApplicationAssignmentsForPool(scope, sanitizedPoolName);
            }
            catch (Exception exApps)
            {
                string text = $"Failed while reading IIS applications assigned to pool '{applicationPoolName}' on server '{windowsServer.Address}'.";
                _log.Error(text, exApps);
                throw new InvalidOperationException(text, exApps);
            }

            return details;
        }
        catch (ManagementException wmiEx)
        {
            // These catches cover failures outside the inner try blocks, such as the pool list,
            // opening the scope or running the pool query. Wrapping gives callers one exception
            // type.
            string message = $"Cannot retrieve WMI details for IIS application pool '{applicationPoolName}' on server '{windowsServer.Address}'.";
            _log.Error(message, wmiEx);
            throw new InvalidOperationException(message, wmiEx);
        }
        catch (UnauthorizedAccessException accessEx)
        {
            string message = $"Unauthorized access while retrieving IIS application pool '{applicationPoolName}' details on server '{windowsServer.Address}'.";
            _log.Error(message, accessEx);
            throw new InvalidOperationException(message, accessEx);
        }
    }

    /// <summary>
    /// Builds general information for an application pool.
    /// </summary>
    /// <param name="summary">Initial summary information.</param>
    /// <param name="poolObject">WMI application pool object.</param>
    /// <returns>Populated <see cref="ApplicationPoolGeneralInfo" /> instance.</returns>
    private static ApplicationPoolGeneralInfo BuildApplicationPoolGeneralInfo(IISApplicationPool summary, ManagementObject poolObject)
    {
        // With no WMI object, only the summary name is kept and both flags are false; the
        // remaining fields stay null.
        if (poolObject == null)
        {
            return new ApplicationPoolGeneralInfo
            {
                Name = summary?.Name ?? string.Empty,
                AutoStart = false,
                Enable32BitAppOnWin64 = false
            };
        }

        // The summary name wins over the WMI Name. Every other field reads through
        // GetManagementPropertyValue, so a missing property yields null, which each formatter maps
        // to its own default and Convert.ToString maps to an empty string.
        ApplicationPoolGeneralInfo info = new()
        {
            Name = summary?.Name ?? Convert.ToString(GetManagementPropertyValue(poolObject, "Name"), CultureInfo.InvariantCulture) ?? string.Empty,
            AutoStart = ConvertToBool(GetManagementPropertyValue(poolObject, "AutoStart")),
            ManagedPipelineMode = FormatApplicationPoolPipelineMode(GetManagementPropertyValue(poolObject, "ManagedPipelineMode")),
            ManagedRuntimeVersion = Convert.ToString(GetManagementPropertyValue(poolObject, "ManagedRuntimeVersion"), CultureInfo.InvariantCulture),
            StartMode = FormatApplicationPoolStartMode(GetManagementPropertyValue(poolObject, "StartMode")),
            Enable32BitAppOnWin64 = ConvertToBool(GetManagementPropertyValue(poolObject, "Enable32BitAppOnWin64")),
            QueueLength = FormatNullableNumber(GetManagementPropertyValue(poolObject, "QueueLength")),
            MaxProcesses = FormatNullableNumber(GetManagementPropertyValue(poolObject, "MaxProcesses"))
        };
        return info;
    }

    /// <summary>
    /// Builds the process model information for an application pool.
    /// </summary>
    /// <param name="processModel">ProcessModel WMI object.</param>
    /// <returns>Populated <see cref="ApplicationPoolProcessModelDetails" /> instance.</returns>
    private static ApplicationPoolProcessModelDetails BuildApplicationPoolProcessModelDetails(ManagementBaseObject processModel)
    {
        // A missing section gives null, so callers can tell an absent process model from one with
        // empty values.
        if (processModel == null)
        {
            return null;
        }

        // All values become display text: the identity type as a name, the time limits through
        // FormatTimeSpanValue, flags as Yes or No, counts as invariant numbers, and UserName as
        // plain text.
        return new ApplicationPoolProcessModelDetails
        {
            IdentityType = FormatApplicationPoolIdentityType(GetManagementPropertyValue(processModel, "IdentityType")),
            UserName = Convert.ToString(GetManagementPropertyValue(processModel, "UserName"), CultureInfo.InvariantCulture),
            IdleTimeout = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "IdleTimeout")),
            MaxProcesses = FormatNullableNumber(GetManagementPropertyValue(processModel, "MaxProcesses")),
            PingEnabled = FormatBoolDisplay(GetManagementPropertyValue(processModel, "PingEnabled")),
            PingInterval = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "PingInterval")),
            PingResponseTime = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "PingResponseTime")),
            RapidFailProtection = FormatBoolDisplay(GetManagementPropertyValue(processModel, "RapidFailProtection")),
            RapidFailProtectionInterval = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "RapidFailProtectionInterval")),
            RapidFailProtectionMaxCrashes = FormatNullableNumber(GetManagementPropertyValue(processModel, "RapidFailProtectionMaxCrashes")),
            ShutdownTimeLimit = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "ShutdownTimeLimit")),
            StartupTimeLimit = FormatTimeSpanValue(GetManagementPropertyValue(processModel, "StartupTimeLimit")),
            LoadUserProfile = FormatBoolDisplay(GetManagementPropertyValue(processModel, "LoadUserProfile"))
        };
    }

    /// <summary>
    /// Builds recycling settings for an application pool.
    /// </summary>
    /// <param name="recycling">Recycling WMI object.</param>
    /// <returns>Populated <see cref="ApplicationPoolRecyclingDetails" /> instance.</returns>
    private static ApplicationPoolRecyclingDetails BuildApplicationPoolRecyclingDetails(ManagementBaseObject recycling)
    {
        if (recycling == null)
        {
            return null;
        }

        // The two rotation flags are read from the recycling object itself. LogEvents is the raw
        // LogEventOnRecycle value as text and is not decoded.
        ApplicationPoolRecyclingDetails info = new()
        {
            DisallowOverlappingRotation = FormatBoolDisplay(GetManagementPropertyValue(recycling, "DisallowOverlappingRotation")),
            DisallowRotationOnConfigChange = FormatBoolDisplay(GetManagementPropertyValue(recycling, "DisallowRotationOnConfigChange")),
            LogEvents = Convert.ToString(GetManagementPropertyValue(recycling, "LogEventOnRecycle"), CultureInfo.InvariantCulture)
        };

        // The periodic restart limits live in a nested PeriodicRestart object; when it is absent,
        // the five limit fields stay null.
        if (GetManagementPropertyValue(recycling, "PeriodicRestart") is ManagementBaseObject periodicRestart)
        {
            info.RegularTime = FormatTimeSpanValue(GetManagementPropertyValue(periodicRestart, "Time"));
            info.Requests = FormatNullableNumber(GetManagementPropertyValue(periodicRestart, "Requests"));
            // The three memory limits are treated as kilobytes and converted to byte sizes, and 0
            // is shown as Disabled.
            info.Memory = FormatBytesFromKilobytes(GetManagementPropertyValue(periodicRestart, "Memory"));
            info.PrivateMemory = FormatBytesFromKilobytes(GetManagementPropertyValue(periodicRestart, "PrivateMemory"));
            info.VirtualMemory = FormatBytesFromKilobytes(GetManagementPropertyValue(periodicRestart, "VirtualMemory"));
        }

        return info;
    }

    /// <summary>
    /// Builds CPU limit information for an application pool.
    /// </summary>
    /// <param name="cpu">CPU WMI object.</param>
    /// <returns>Populated <see cref="ApplicationPoolCpuDetails" /> instance.</returns>
    private static ApplicationPoolCpuDetails BuildApplicationPoolCpuDetails(ManagementBaseObject cpu)
    {
        if (cpu == null)
        {
            return null;
        }

        // Limit, Action and ResetInterval each go through their own formatter; a missing Cpu
        // section gives null rather than an object of defaults.
        return new ApplicationPoolCpuDetails
        {
            Limit = FormatApplicationPoolCpuLimit(GetManagementPropertyValue(cpu, "Limit")),
            Action = FormatApplicationPoolCpuAction(GetManagementPropertyValue(cpu, "Action")),
            ResetInterval = FormatTimeSpanValue(GetManagementPropertyValue(cpu, "ResetInterval"))
        };
    }

    /// <summary>
    /// Retrieves the application assignments for the specified application pool.
    /// </summary>
    /// <param name="scope">Management scope positioned at root\WebAdministration.</param>
    /// <param name="sanitizedApplicationPoolName">Sanitized application pool name.</param>
    /// <returns>List of <see cref="ApplicationAssignment" /> entries.</returns>
    private static List<ApplicationAssignment> GetApplicationAssignmentsForPool(ManagementScope scope, string sanitizedApplicationPoolName)
    {
        // Lists the site and path of each application whose ApplicationPool equals the given name.
        // The name must already be escaped, because it is placed inside the WQL string as it
        // stands.
        List<ApplicationAssignment> assignments = new();

        ObjectQuery query = new($"SELECT * FROM Application WHERE ApplicationPool = '{sanitizedApplicationPoolName}'");

        ManagementObjectSearcher searcher = null;
        try
        {
            searcher = new ManagementObjectSearcher(scope, query);

            // Each application object is disposed after its two values are copied, and the
            // searcher is disposed in the outer finally. A null value becomes an empty string
            // through Convert.ToString.
            foreach (ManagementObject appObject in searcher.Get().Cast<ManagementObject>())
            {
                try
                {
                    assignments.Add(new ApplicationAssignment
                    {
                        SiteName = Convert.ToString(GetManagementPropertyValue(appObject, "SiteName"), CultureInfo.InvariantCulture),
                        Path = Convert.ToString(GetManagementPropertyValue(appObject, "Path"), CultureInfo.InvariantCulture)
                    });
                }
                finally
                {
                    appObject?.Dispose();
                }
            }
        }
        finally
        {
            searcher?.Dispose();
        }

        return assignments;
    }

    /// <summary>
    /// Formats the managed pipeline mode value into a human-readable string.
    /// </summary>
    /// <param name="value">Raw value from WMI property.</param>
    /// <returns>Formatted mode name.</returns>
    private static string FormatApplicationPoolPipelineMode(object value)
    {
        // Null means the property was not read and is shown as Unknown. The number 0 maps to
        // Integrated and 1 to Classic, other numbers give text such as "Unknown (5)", and
        // non-numeric text such as "Integrated" is returned unchanged.
        if (value == null)
        {
            return "Unknown";
        }

        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            return numeric switch
            {
                0 => "Integrated",
                1 => "Classic",
                _ => $"Unknown ({numeric})"
            };
        }

        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats the start mode value into a human-readable string.
    /// </summary>
    /// <param name="value">Raw value from WMI property.</param>
    /// <returns>Formatted start mode name.</returns>
    private static string FormatApplicationPoolStartMode(object value)
    {
        // Unlike the pipeline mode, a null start mode is shown as On demand, the same as 0; 1 is
        // shown as Always running.
        if (value == null)
        {
            return "On demand";
        }

        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            return numeric switch
            {
                0 => "On demand",
                1 => "Always running",
                _ => $"Unknown ({numeric})"
            };
        }

        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats the identity type for a process model.
    /// </summary>
    /// <param name="value">Raw value from WMI property.</param>
    /// <returns>Formatted identity type name.</returns>
    private static string FormatApplicationPoolIdentityType(object value)
    {
        // A null identity type is shown as ApplicationPoolIdentity, the same as 4. The numbers 0
        // to 4 map to the names in the order listed, and other numbers are shown as Unknown with
        // the number.
        if (value == null)
        {
            return "ApplicationPoolIdentity";
        }

        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            return numeric switch
            {
                0 => "LocalSystem",
                1 => "LocalService",
                2 => "NetworkService",
                3 => "SpecificUser",
                4 => "ApplicationPoolIdentity",
                _ => $"Unknown ({numeric})"
            };
        }

        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats the CPU limit portion of the application pool CPU configuration.
    /// </summary>
    /// <param name="value">Raw value representing the percentage limit.</param>
    /// <returns>Formatted string (e.g., Unlimited, 75%).</returns>
    private static string FormatApplicationPoolCpuLimit(object value)
    {
        // Null is shown as N/A.
        if (value == null)
        {
            return "N/A";
        }

        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            // Zero or a negative number means Unlimited. A positive number is printed with a
            // percent sign and no scaling, so 75 becomes "75%".
            if (numeric <= 0)
            {
                return "Unlimited";
            }

            return $"{numeric}%";
        }

        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats the CPU action portion of the application pool CPU configuration.
    /// </summary>
    /// <param name="value">Raw value from WMI property.</param>
    /// <returns>Formatted action name.</returns>
    private static string FormatApplicationPoolCpuAction(object value)
    {
        // Null is shown the same as 0, as No Action. The numbers 1 to 3 map to the names below,
        // and other numbers are shown as Unknown.
        if (value == null)
        {
            return "No Action";
        }

        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            return numeric switch
            {
                0 => "No Action",
                1 => "Kill W3wp",
                2 => "Throttle",
                3 => "Throttle Under Load",
                _ => $"Unknown ({numeric})"
            };
        }

        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Formats a timespan value returned from WMI.
    /// </summary>
    /// <param name="value">Raw value from WMI property.</param>
    /// <returns>Formatted timespan string or <c>null</c> when not set.</returns>
    private static string FormatTimeSpanValue(object value)
    {
        // Returns null for a missing value, "0" for a zero span, and the standard TimeSpan text
        // otherwise. A TimeSpan of 20 minutes and the text "00:20:00" both give "00:20:00".
        if (value == null)
        {
            return null;
        }

        if (value is TimeSpan ts)
        {
            return ts == TimeSpan.Zero ? "0" : ts.ToString();
        }

        string text = Convert.ToString(value, CultureInfo.InvariantCulture);
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Text that TimeSpan.TryParse cannot read is returned unchanged, so an unfamiliar format
        // still reaches the display instead of being dropped.
        if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan parsed))
        {
            return parsed == TimeSpan.Zero ? "0" : parsed.ToString();
        }

        return text;
    }

    /// <summary>
    /// Formats numeric values returned from WMI.
    /// </summary>
    /// <param name="value">Raw numeric value.</param>
    /// <returns>Formatted string or <c>null</c> when not set.</returns>
    private static string FormatNullableNumber(object value)
    {
        if (value == null)
        {
            return null;
        }

        // Integral types print as invariant digits. Any other value is parsed as a double with
        // NumberStyles.Any and printed back, so "1,024" becomes "1024" and "12.50" becomes "12.5".
        // Text that does not parse is returned as it is.
        return value switch
        {
            int intValue => intValue.ToString(CultureInfo.InvariantCulture),
            uint uintValue => uintValue.ToString(CultureInfo.InvariantCulture),
            long longValue => longValue.ToString(CultureInfo.InvariantCulture),
            ulong ulongValue => ulongValue.ToString(CultureInfo.InvariantCulture),
            _ => double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double result)
                ? result.ToString(CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// Formats boolean values returned from WMI.
    /// </summary>
    /// <param name="value">Raw value from WMI property.</param>
    /// <returns>Human-readable boolean string (e.g., No, Yes).</returns>
    private static string FormatBoolDisplay(object value)
    {
        // Null stays null, so a flag that was not read shows blank rather than No. Any other value
        // goes through ConvertToBool, where unreadable text counts as No.
        if (value == null)
        {
            return null;
        }

        return ConvertToBool(value) ? "Yes" : "No";
    }

    /// <summary>
    /// Formats numeric byte values that are expressed in kilobytes.
    /// </summary>
    /// <param name="value">Raw value reported by WMI.</param>
    /// <returns>Formatted string (e.g., 512 MB).</returns>
    private static string FormatBytesFromKilobytes(object value)
    {
        if (value == null)
        {
            return null;
        }

        // Text that is not a non-negative whole number, such as "-1" or "1.5", is returned without
        // conversion.
        if (!ulong.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong numeric))
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // Zero is shown as Disabled instead of a size.
        if (numeric == 0)
        {
            return "Disabled";
        }

        // Kilobytes are multiplied by 1024 before formatting, so 512000 becomes 524,288,000 bytes,
        // which is then passed to Doubles.ConvertByteSizeToString for display.
        double bytes = numeric * 1024d;
        return Doubles.ConvertByteSizeToString(bytes, 1);
    }

    /// <summary>
    /// Converts WMI property values to boolean.
    /// </summary>
    /// <param name="value">Raw property value.</param>
    /// <returns>Boolean representation.</returns>
    private static bool ConvertToBool(object value)
    {
        // Accepts a real bool, any integer text, or the words true and false in any case. For
        // integers, non-zero is true, so "2" is true. Null and anything else are false.
        if (value == null)
        {
            return false;
        }

        if (value is bool boolValue)
        {
            return boolValue;
        }

        if (int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numeric))
        {
            return numeric != 0;
        }

        if (bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out bool parsed))
        {
            return parsed;
        }

        return false;
    }

    /// <summary>
    /// Safely reads a property value from a WMI management object.
    /// </summary>
    /// <param name="managementObject">The management object to read from.</param>
    /// <param name="propertyName">Name of the property to retrieve.</param>
    /// <returns>Property value or <c>null</c> when unavailable.</returns>
    private static object GetManagementPropertyValue(ManagementBaseObject managementObject, string propertyName)
    {
        // Returns null instead of throwing for a null object, a blank name, or a property the
        // object does not have; the indexer would throw for the last case.
        if (managementObject == null || string.IsNullOrWhiteSpace(propertyName))
        {
            return null;
        }

        try
        {
            // The property collection is scanned by name without case, so "returnvalue" finds
            // ReturnValue. The first matching property's value is returned even when that value is
            // null.
            foreach (PropertyData property in managementObject.Properties)
            {
                if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    return property.Value;
                }
            }
        }
        catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.NotFound || ex.ErrorCode == ManagementStatus.InvalidProperty)
        {
            // Not-found and invalid-property errors are only logged in debug mode. Other
            // ManagementException errors are logged as warnings, and exception types other than
            // ManagementException are not caught.
            if (DebugFlag.DebugMode)
            {
                _log.DebugFormat("WMI property '{0}' not available on object '{1}'.", propertyName, managementObject.ClassPath?.ClassName);
            }

            return null;
        }
        catch (ManagementException ex)
        {
            _log.Warn($"Failed to read WMI property '{propertyName}' on object '{managementObject.ClassPath?.ClassName}'.", ex);
            return null;
        }

        // Reached when no property has the requested name.
        return null;
    }

    /// <summary>
    /// Starts the web site.
    /// </summary>
    /// <returns></returns>
    public static bool StartWebSite(WindowsServerEntry windowsServer, string webSiteName)
    {
        return ExecuteWebSiteMethod(windowsServer, webSiteName, "Start");
    }

    /// <summary>
    /// Stops the web site.
    /// </summary>
    /// <returns></returns>
    public static bool StopWebSite(WindowsServerEntry windowsServer, string webSiteName)
    {
        return ExecuteWebSiteMethod(windowsServer, webSiteName, "Stop");
    }

    /// <summary>
    /// Recycles the Web-Site.
    /// </summary>
    /// <returns></returns>
    public static bool RecycleWebSite(WindowsServerEntry windowsServer, string webSiteName)
    {
        // Calls Stop and then Start, each followed by a one-second pause inside
        // ExecuteWebSiteMethod. The Stop result is discarded, so the return value shows only
        // whether Start succeeded. A name that fails sanitizing throws from the Stop call before
        // Start runs.
        _ = ExecuteWebSiteMethod(windowsServer, webSiteName, "Stop");
        return ExecuteWebSiteMethod(windowsServer, webSiteName, "Start");
    }

    /// <summary>
    /// Executes the web site method.
    /// </summary>
    /// <param name="webSiteName">Name of the web site.</param>
    /// <param name="methodName">Name of the method.</param>
    /// <returns></returns>
    private static bool ExecuteWebSiteMethod(WindowsServerEntry windowsServer, string webSiteName, string methodName)
    {
        // Calls the named method, such as Start or Stop, on every Site whose Name equals the
        // escaped name. A name that fails sanitizing is logged and rethrown, while WMI, access and
        // other errors return false. If no site matches, nothing is called and the result is still
        // true.
        try
        {
            // Sanitize the website name to prevent WMI injection.
            string sanitizedWebSiteName = SanitizeWmiQueryValue(webSiteName);

            ObjectQuery query = new($"SELECT * FROM Site WHERE Name = '{sanitizedWebSiteName}'");

            ManagementObjectSearcher searcher = null;
            try
            {
                // A new scope is opened per call. A CreateManagementScope failure, such as an
                // unreachable host or a rejected address, reaches the generic catch below and
                // gives false.
                searcher = new(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query);
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject m in collection.Cast<ManagementObject>())
                {
                    try
                    {
                        m.InvokeMethod(methodName, null);
                        // Blocks the calling thread for one second after each call, so the Stop
                        // and Start sent by RecycleWebSite are spaced by at least that much.
                        Task.Delay(1000).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                    finally
                    {
                        m?.Dispose();
                    }
                }
            }
            finally
            {
                searcher?.Dispose();
            }
        }
        catch (ArgumentException ex)
        {
            // Only sanitizing errors are rethrown; every other failure is turned into a false
            // result below.
            _log.Error($"WMI value sanitization failed for website name: {webSiteName}. Additional context: Website name contains dangerous patterns or invalid content.", ex);
            throw;
        }
        catch (ManagementException ex)
        {
            _log.Error($"WMI ManagementException: Cannot execute method on website", ex);
            return false;
        }
        catch (UnauthorizedAccessException ex)
        {
            _log.Error($"UnauthorizedAccessException: Access denied when trying to execute method on Web Site", ex);
            return false;
        }
        catch (Exception ex)
        {
            _log.Error($"Exception: An error occurred while trying to execute method on Web Site", ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starts or stops an FTP site through a remote PowerShell script instead of WMI. methodName
    /// becomes the verb of the IISAdministration cmdlet: Start gives Start-IISSite, and Stop gives
    /// Stop-IISSite with -Confirm:$false so no prompt is raised. Returns true whenever the script
    /// run does not throw; its output is not examined.
    /// </summary>
    public static bool ExecuteFtpSiteMethod(WindowsServerEntry windowsServer, string ftpSiteName, string methodName)
    {
        // FTP site state retrieval via WMI is not supported, so use PowerShell.

        try
        {
            // The confirmation switch is added only for Stop; any other method name runs without
            // it.
            string stopSwitch = methodName == "Stop" ? $" -Confirm:$false" : string.Empty;

            // Escape single quotes for the PowerShell single-quoted string.
            string escapedSiteName = ftpSiteName?.Replace("'", "''");

            // The site name goes inside single quotes with each inner quote doubled, so shop's
            // site becomes 'shop''s site'; a null name leaves the quotes empty.
            string powerShellScript = $@"
            Import-Module IISAdministration
            {methodName}-IISSite -Name '{escapedSiteName}' {stopSwitch}
            ";

            // The asynchronous run is waited on synchronously, and the result it returns is
            // discarded.
            PowerShellHelper.RunPowerShellAsync(
                new PowerShellScript
                {
                    Script = powerShellScript,
                    Enabled = true,
                    DisplayName = $"IIS FTP Site {methodName}"
                },
                new PowerShellAuthentication
                {
                    Address = windowsServer.Address
                }
            ).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            // Any exception from building or running the script is logged and reported as false.
            _log.Error($"Cannot execute method '{methodName}' on FTP site '{ftpSiteName}' on server '{windowsServer.Address}'.", ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads an FTP site's state through the WebAdministration PowerShell provider and maps it to
    /// the state numbers used elsewhere. It returns 1 when the output text contains Started, 3
    /// otherwise, including when LogText is null, and 4 when the run throws.
    /// </summary>
    public static uint IIS_FTPGetState(WindowsServerEntry windowsServer, string ftpSiteName)
    {
        // FTP site state retrieval via WMI is not supported, so use PowerShell.

        try
        {
            // Escape single quotes for the PowerShell single-quoted string.
            string escapedSiteName = ftpSiteName?.Replace("'", "''");

            // The script prints the State property of the site item; the name is quoted with inner
            // quotes doubled, as in ExecuteFtpSiteMethod.
            string script = $@"
                Import-Module WebAdministration
                $ftpSite = Get-Item 'IIS:\Sites\{escapedSiteName}'
                $ftpSite.State
            ";

            // Waited on synchronously. GetWebsiteState calls this once per FTP site while
            // GetIISWebsites walks the site list, so each FTP site adds one remote PowerShell run
            // to that walk.
            PowerShellResult psResult = PowerShellHelper.RunPowerShellAsync(
                new PowerShellScript
                {
                    Script = script,
                    Enabled = true,
                    DisplayName = $"IIS FTP Site {ftpSiteName}"
                },
                new PowerShellAuthentication
                {
                    Address = windowsServer.Address
                }
                ).GetAwaiter().GetResult();

            // Evaluate the reported site state.
            if (psResult.LogText?.Contains("Started") ?? false)
            {
                // The test is a case-sensitive substring search over the whole output, so output
                // that does not contain "Started", including "Starting" or no output at all, is
                // reported as stopped.
                return 1;// Started
            }
            else
            {
                return 3;// Stopped
            }
        }
        catch (Exception ex)
        {
            _log.Error($"Cannot retrieve status for FTP site '{ftpSiteName}' on server '{windowsServer.Address}'.", ex);
            return 4; //Unknown.
        }
    }

    /// <summary>
    /// Starts the applicationPool.
    /// </summary>
    /// <returns></returns>
    public static bool StartApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
    {
        return ExecuteAppPoolMethod(windowsServer, appPoolName, "Start");
    }

    /// <summary>
    /// Stops the application pool.
    /// </summary>
    /// <returns></returns>
    public static bool StopApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
    {
        return ExecuteAppPoolMethod(windowsServer, appPoolName, "Stop");
    }

    /// <summary>
    /// Recycles the Application pool.
    /// </summary>
    /// <returns></returns>
    public static bool RecycleApplicationPool(WindowsServerEntry windowsServer, string appPoolName)
    {
        // Recycle goes through ShouldInvokeMethod like Start and Stop, so it is only sent to a
        // pool whose state is 1.
        return ExecuteAppPoolMethod(windowsServer, appPoolName, "Recycle");
    }

    /// <summary>
    /// Executes the application pool method.
    /// </summary>
    /// <param name="appPoolName">Name of the application pool.</param>
    /// <param name="methodName">Name of the method.</param>
    /// <returns></returns>
    private static bool ExecuteAppPoolMethod(WindowsServerEntry windowsServer, string appPoolName, string methodName)
    {
        // Argument checks run outside the try, so a null server or a blank address, pool name or
        // method name throws to the caller instead of returning false.
        ValidateAppPoolMethodParameters(windowsServer, appPoolName, methodName);

        try
        {
            // Sanitizing happens inside the core call, so a rejected pool name becomes an
            // ArgumentException that the generic catch turns into false, unlike
            // ExecuteWebSiteMethod, which rethrows it. A pool that needs no action, or the absence
            // of any matching pool, still returns true.
            ExecuteAppPoolMethodCore(windowsServer, appPoolName, methodName);
            return true;
        }
        catch (ManagementException ex)
        {
            _log.Error($"WMI ManagementException: Cannot execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'", ex);
            return false;
        }
        catch (UnauthorizedAccessException ex)
        {
            _log.Error($"UnauthorizedAccessException: Access denied when trying to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'", ex);
            return false;
        }
        catch (Exception ex)
        {
            _log.Error($"Exception: An error occurred while trying to execute method '{methodName}' on application pool '{appPoolName}' on server '{windowsServer.Address}'", ex);
            return false;
        }
    }

    /// <summary>
    /// Validates parameters for application pool method execution.
    /// </summary>
    /// <param name="appPoolName">The application pool name.</param>
    /// <param name="methodName">The method name.</param>
    private static void ValidateAppPoolMethodParameters(WindowsServerEntry windowsServer, string appPoolName, string methodName)
    {
        // Each check throws at the first problem. methodName is only checked for content here, and
        // ShouldInvokeMethod later skips any method name it does not list.
        if (windowsServer == null)
        {
            throw new ArgumentNullException(nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(windowsServer.Address))
        {
            throw new ArgumentException("Server address cannot be null or empty.", nameof(windowsServer));
        }

        if (string.IsNullOrWhiteSpace(appPoolName))
        {
            throw new ArgumentException("Application pool name cannot be null or empty.", nameof(appPoolName));
        }

        if (string.IsNullOrWhiteSpace(methodName))
        {
            throw new ArgumentException("Method name cannot be null or empty.", nameof(methodName));
        }
    }

    /// <summary>
    /// Executes the application pool method with secure WMI query construction.
    /// </summary>
    /// <param name="appPoolName">The application pool name.</param>
    /// <param name="methodName">The method name.</param>
    private static void ExecuteAppPoolMethodCore(WindowsServerEntry windowsServer, string appPoolName, string methodName)
    {
        // Use secure WMI query construction with validation.
        // Sanitize the application pool name to prevent WMI injection.
        string sanitizedPoolName = SanitizeWmiQueryValue(appPoolName);

        // Create a secure query with explicit property selection.
        ObjectQuery query = new($"SELECT * FROM ApplicationPool WHERE Name = '{sanitizedPoolName}'");

        // Create ManagementObjectSearcher.
        ManagementObjectSearcher searcher = null;
        // Every pool with the escaped name is processed. The searcher is disposed in finally, and
        // each pool object is disposed inside ProcessAppPoolMethod.
        try
        {
            searcher = new(CreateManagementScope(windowsServer.Address, @"root\WebAdministration"), query);
            foreach (ManagementObject m in searcher.Get().Cast<ManagementObject>())
            {
                ProcessAppPoolMethod(m, methodName);
            }
        }
        finally
        {
            searcher?.Dispose();
        }
    }

    /// <summary>
    /// Processes method execution on a single application pool object.
    /// </summary>
    /// <param name="m">The management object.</param>
    /// <param name="methodName">The method name.</param>
    private static void ProcessAppPoolMethod(ManagementObject m, string methodName)
    {
        try
        {
            // The current state is read first and cast straight to uint; it decides whether the
            // method is called at all.
            uint state = (uint)m.InvokeMethod("GetState", null);
            if (ShouldInvokeMethod(methodName, state))
            {
                m.InvokeMethod(methodName, null);
                // The one-second wait follows only a call that was actually made; a skipped call
                // returns at once.
                Task.Delay(1000).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }
        finally
        {
            m?.Dispose();
        }
    }

    /// <summary>
    /// Determines if method should be invoked based on current state.
    /// </summary>
    /// <param name="methodName">The method name.</param>
    /// <param name="state">Current application pool state.</param>
    /// <returns>True if method should be invoked.</returns>
    private static bool ShouldInvokeMethod(string methodName, uint state)
    {
        // Start is sent only when the state is not 1 (Started), Stop only when it is not 3
        // (Stopped), and Recycle only when it is 1. Any other method name gives false, so nothing
        // runs, yet the caller still reports success. For example, Recycle on a stopped pool in
        // state 3 does nothing.
        return methodName switch
        {
            "Start" => state != 1,     // Not started.
            "Stop" => state != 3,      // Not stopped.
            "Recycle" => state == 1,   // Only recycle if started.
            _ => false
        };
    }

    #region Calls to Interact With IIS Manager.

    /// <summary>
    /// Runs the blocking collection on a thread-pool thread while keeping log correlation. The
    /// log4net NDC text is captured on the calling thread and pushed again inside Task.Run, because
    /// NDC is held per thread and the worker thread does not carry the caller's stack.
    /// </summary>
    internal static async Task<InternetInformationServiceDetails> GetInternetInformationServiceAsync(string address)
    {
        // Capture the current NDC context before calling Task.Run to preserve it across async boundary.
        string ndcContext = NdcScope.Capture();

        if (DebugFlag.DebugMode)
        {
            _log.DebugFormat("GetInternetInformationServiceAsync: Captured NDC = '{0}'", ndcContext ?? "(null)");
        }

        // The pushed NDC is popped when the using block ends, before the worker thread goes back
        // to the pool, so it does not stay on that thread. ConfigureAwait(false) lets the
        // continuation run on any thread.
        var result = await Task.Run(() =>
        {
            // Push the captured NDC context onto this thread's log4net NDC stack, so that
            // any application log calls made within GetInternetInformationService produce
            // events correlated to the originating ServiceJob.
            using (NDC.Push(ndcContext))
            {
                if (DebugFlag.DebugMode)
                {
                    _log.DebugFormat("GetInternetInformationServiceAsync Task.Run: Pushed NDC = '{0}'", ndcContext ?? "(null)");
                }

                return GetInternetInformationService(address);
            }
        }).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Never throws; errors are stored on the result's Exception. Pools are read before sites, and
    /// because both share one try, a failure reading pools leaves sites and log data unset.
    /// </summary>
    internal static InternetInformationServiceDetails GetInternetInformationService(string address)
    {
        InternetInformationServiceDetails iisDetails = new();

        try
        {
            // Reuse the existing WindowsServerEntry pattern from helper methods.
            WindowsServerEntry wse = new() { Address = address };

            // A temporary WindowsServerEntry carries only the address, so the public helpers that
            // take an entry can be reused here.
            iisDetails.ApplicationPools = GetIISApplicationPools(wse);
            iisDetails.WebSites = GetIISWebsites(wse);

            // Log location and size are optional. A failure here only logs a warning and zeroes
            // the log fields, leaving pools and sites in place and Exception unset.
            try
            {
                // GetIISLogLocation returns null when it finds nothing, and that null is passed on
                // to GetIISLogSize as the directory.
                iisDetails.LogDirectory = GetIISLogLocation(wse);
                (iisDetails.LogFileCount, iisDetails.LogTotalSizeBytes) = GetIISLogSize(wse, iisDetails.LogDirectory);
            }
            catch (Exception logEx)
            {
                _log.WarnFormat("Could not collect IIS log information for server '{0}': {1}", address, logEx.Message);
                iisDetails.LogDirectory = null;
                iisDetails.LogTotalSizeBytes = 0;
                iisDetails.LogFileCount = 0;
            }
        }
        catch (Exception ex)
        {
            // The exception is kept on the result, so GetApplicationPoolsAndsites can mark IIS
            // Unavailable while still using any lists that were filled.
            iisDetails.Exception = ex;
            _log.Error($"An error occurred while getting information about Internet Information Service from Server: '{address}' running on host: '{Environment.MachineName}'", ex);
        }

        return iisDetails;
    }

    /// <summary>
    /// Debug messages are written only while DebugFlag.DebugMode is on.
    /// </summary>
    private static void LogDebug(string msg)
    {
        if (DebugFlag.DebugMode)
        {
            _log.Debug(msg);
        }
    }

    /// <summary>
    /// Finds the IIS log folder through the remote registry. It first tries the LogFileDirectory
    /// value under W3SVC, then falls back to a default folder on the drive taken from SystemRoot.
    /// Any failure, including the security checks, is logged and ends in null, and so does finding
    /// neither value. The path returned is as seen on the remote server, not a UNC path.
    /// </summary>
    public static string GetIISLogLocation(WindowsServerEntry windowsServer)
    {
        try
        {
            // Validate the address parameter.
            string validatedAddress;
            try
            {
                validatedAddress = SecurityValidationHelper.ValidateServerAddress(windowsServer.Address, nameof(windowsServer.Address));
            }
            catch (ArgumentException ex)
            {
                _log.Error("Security validation failed for server address", ex);
                // This InvalidOperationException is caught by the outer catch of this same method,
                // so callers still receive only null.
                throw new InvalidOperationException($"Invalid server address for security reasons: {ex.Message}", ex);
            }

            // Try to get IIS log location from W3SVC registry first.
            string w3svcRegistryPath = @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters";
            try
            {
                w3svcRegistryPath = SecurityValidationHelper.ValidateRegistryPath(w3svcRegistryPath, "registryPath");
            }
            catch (ArgumentException ex)
            {
                _log.Error("Security validation failed for registry path", ex);
                throw new InvalidOperationException($"Registry access denied for security reasons: {ex.Message}", ex);
            }

            // Each lookup opens its own remote base key. A missing subkey gives null and falls
            // through to the next lookup.
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, validatedAddress))
            using (RegistryKey keyPath = baseKey.OpenSubKey(w3svcRegistryPath))
            {
                if (keyPath != null)
                {
                    // A blank LogFileDirectory is treated the same as a missing one, and the
                    // fallback is used.
                    string logLocation = keyPath.GetValue("LogFileDirectory")?.ToString();
                    if (!string.IsNullOrWhiteSpace(logLocation))
                    {
                        return logLocation;
                    }
                }
            }

            // Fallback to the system drive logs location.
            string systemVersionPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            try
            {
                systemVersionPath = SecurityValidationHelper.ValidateRegistryPath(systemVersionPath, "registryPath");
            }
            catch (ArgumentException ex)
            {
                _log.Error("Security validation failed for system version registry path", ex);
                throw new InvalidOperationException($"Registry access denied for security reasons: {ex.Message}", ex);
            }

            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, validatedAddress))
            using (RegistryKey keyPath = baseKey.OpenSubKey(systemVersionPath))
            {
                if (keyPath != null)
                {
                    string systemRoot = keyPath.GetValue("SystemRoot")?.ToString();
                    if (!string.IsNullOrWhiteSpace(systemRoot))
                    {
                        // Path.GetPathRoot keeps only the drive: a SystemRoot of C:\Windows gives
                        // C:\, and the result is C:\inetpub\logs\LogFiles.
                        string systemDrive = Path.GetPathRoot(systemRoot);
                        if (!string.IsNullOrWhiteSpace(systemDrive))
                        {
                            return Path.Combine(systemDrive, @"inetpub\logs\LogFiles");
                        }
                    }
                }
            }
        }
        catch (Exception exGetLogLocation)
        {
            _log.Error($"Error finding IIS log location on Windows Server: '{windowsServer.Address}'", exGetLogLocation);
        }

        // Reached when neither registry value gives a usable path, or after any error.
        return null;
    }

    /// <summary>
    /// Retrieves total size (in bytes) and file count for .log files under a UNC IIS log directory.
    /// </summary>
    public static (int LogFileCount, long TotalSizeBytes) GetIISLogSize(WindowsServerEntry windowsServer, string logDir)
    {
        // Counts and sizes every .log file under the directory and all its subfolders on the
        // remote share. A validation failure or a missing directory gives (0, 0), and a failure
        // part way through returns the totals gathered up to that point.
        int fileCount = 0;
        long totalSize = 0;

        try
        {
            // Validate and construct secure UNC path.
            string secureUncPath;
            try
            {
                // SecurityValidationHelper turns the remote address and the server-side log path
                // into a UNC path. A rejected path is logged and yields zeros rather than an
                // exception.
                secureUncPath = SecurityValidationHelper.ConstructSecureUncPath(windowsServer.Address, logDir, nameof(logDir));
            }
            catch (ArgumentException ex)
            {
                _log.Error("Security validation failed for UNC path construction", ex);
                return (0, 0);
            }

            if (!Directory.Exists(secureUncPath))
            {
                _log.WarnFormat("Log directory does not exist: {0}", secureUncPath);
                return (0, 0);
            }

            // Get all log files in parallel.
            var logFiles = Directory.EnumerateFiles(secureUncPath, "*.log", SearchOption.AllDirectories)
                .AsParallel()
                .Select(file => new FileInfo(file));

            // Calculate total size and file count.
            foreach (FileInfo fileInfo in logFiles)
            {
                try
                {
                    // The FileInfo objects are created in parallel, but this loop body runs on the
                    // calling thread, so the two counters are updated one file at a time. A file
                    // whose length cannot be read is skipped and counted in neither total.
                    totalSize += fileInfo.Length;
                    fileCount++;
                }
                catch (UnauthorizedAccessException)
                {
                    _log.WarnFormat("Skipping locked file: {0}", fileInfo.FullName);
                }
                catch (Exception ex)
                {
                    _log.Error($"Cannot delete file", ex);
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error($"Error cleaning IIS Logs on Server: '{windowsServer.Address}'", ex);
        }

        return (fileCount, totalSize);
    }

    /// <summary>
    /// Removes old log files older than the specified number of days.
    /// </summary>
    /// <param name="windowsServer">The Windows server entry containing connection information.</param>
    /// <param name="daysToKeep">Number of days to keep log files. Files older than this will be deleted.</param>
    /// <returns>A value tuple containing the number of deleted files and total bytes freed.</returns>
    public static (int DeletedCount, long BytesFreed) CleanOldIISLogs(WindowsServerEntry windowsServer, string logDir, int daysToKeep)
    {
        // Deletes every .log file under the directory and its subfolders whose last write time, in
        // local time, is before now minus daysToKeep. With daysToKeep 7, a file last written eight
        // days ago is deleted and one from yesterday stays. With 0, anything older than now
        // qualifies, and a negative value puts the cutoff in the future, so every log qualifies.
        int deletedCount = 0;
        long bytesFreed = 0;
        DateTime cutoffDate = DateTime.Now.AddDays(-daysToKeep);

        try
        {
            // Validate and construct secure UNC path.
            string secureUncPath;
            try
            {
                // Same path checks as GetIISLogSize: a rejected path or a missing directory
                // deletes nothing and returns (0, 0).
                secureUncPath = SecurityValidationHelper.ConstructSecureUncPath(windowsServer.Address, logDir, nameof(logDir));
            }
            catch (ArgumentException ex)
            {
                _log.Error("Security validation failed for UNC path construction", ex);
                return (0, 0);
            }

            if (!Directory.Exists(secureUncPath))
            {
                _log.WarnFormat("Log directory does not exist: {0}", secureUncPath);
                return (0, 0);
            }

            // Get all log files in parallel and filter by age.
            var filesToDelete = Directory.EnumerateFiles(secureUncPath, "*.log", SearchOption.AllDirectories)
                .AsParallel()
                .Select(file => new FileInfo(file))
                .Where(fileInfo => fileInfo.LastWriteTime < cutoffDate);

            // Delete old files and track statistics.
            foreach (FileInfo fileInfo in filesToDelete)
            {
                try
                {
                    // The length is read before deleting, because the file no longer exists
                    // afterwards. The counters grow only after File.Delete succeeds, so failed
                    // deletions are not counted.
                    long fileLength = fileInfo.Length;
                    File.Delete(fileInfo.FullName);
                    bytesFreed += fileLength;
                    deletedCount++;
                }
                catch (UnauthorizedAccessException)
                {
                    _log.WarnFormat("Skipping locked file: {0}", fileInfo.FullName);
                }
                catch (Exception ex)
                {
                    _log.Error($"Cannot delete file", ex);
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error($"Error cleaning old IIS Logs on Server: '{windowsServer.Address}'", ex);
        }

        // If enumeration fails midway, files already deleted are still included in the returned
        // counts.
        return (deletedCount, bytesFreed);
    }

    #endregion

    /// <summary>
    /// Detailed configuration of an IIS application pool.
    /// </summary>
    public sealed class IisApplicationPoolDetailsModel
    {
        /// <summary>
        /// The pool's entry from GetIISApplicationPools, matched by name, carrying its state and
        /// 32-bit flag.
        /// </summary>
        public IISApplicationPool Summary { get; set; }

        /// <summary>
        /// Never null in a model returned by GetApplicationPoolDetails, which throws rather than
        /// return without it.
        /// </summary>
        public ApplicationPoolGeneralInfo General { get; set; }

        /// <summary>
        /// Null when the pool object has no process model section; Recycling and Cpu follow the
        /// same rule for their sections.
        /// </summary>
        public ApplicationPoolProcessModelDetails ProcessModel { get; set; }

        public ApplicationPoolRecyclingDetails Recycling { get; set; }

        public ApplicationPoolCpuDetails Cpu { get; set; }

        /// <summary>
        /// Starts as an empty list and is replaced by the result of the assignment query.
        /// </summary>
        public List<ApplicationAssignment> Applications { get; set; } = [];
    }

    /// <summary>
    /// General settings of an IIS application pool.
    /// </summary>
    public sealed class ApplicationPoolGeneralInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// AutoStart and Enable32BitAppOnWin64 are real booleans, false when unknown, while the
        /// other settings are display text.
        /// </summary>
        public bool AutoStart { get; set; }

        public string ManagedPipelineMode { get; set; }

        public string ManagedRuntimeVersion { get; set; }

        public string StartMode { get; set; }

        public bool Enable32BitAppOnWin64 { get; set; }

        /// <summary>
        /// QueueLength and MaxProcesses are numbers formatted as invariant text, or null when WMI
        /// gave no value.
        /// </summary>
        public string QueueLength { get; set; }

        public string MaxProcesses { get; set; }
    }

    /// <summary>
    /// Process model settings of an IIS application pool.
    /// </summary>
    public sealed class ApplicationPoolProcessModelDetails
    {
        /// <summary>
        /// Every process model value is display text: a name for the identity type, TimeSpan text
        /// or "0" for the time limits, and Yes or No for the flags.
        /// </summary>
        public string IdentityType { get; set; }

        public string UserName { get; set; }

        public string IdleTimeout { get; set; }

        public string MaxProcesses { get; set; }

        public string PingEnabled { get; set; }

        public string PingInterval { get; set; }

        public string PingResponseTime { get; set; }

        public string RapidFailProtection { get; set; }

        public string RapidFailProtectionInterval { get; set; }

        public string RapidFailProtectionMaxCrashes { get; set; }

        public string ShutdownTimeLimit { get; set; }

        public string StartupTimeLimit { get; set; }

        public string LoadUserProfile { get; set; }
    }

    /// <summary>
    /// Recycling settings of an IIS application pool.
    /// </summary>
    public sealed class ApplicationPoolRecyclingDetails
    {
        /// <summary>
        /// RegularTime and the limits below come from the nested PeriodicRestart section and stay
        /// null without it; the memory limits are formatted byte sizes or Disabled.
        /// </summary>
        public string RegularTime { get; set; }

        public string Requests { get; set; }

        public string Memory { get; set; }

        public string PrivateMemory { get; set; }

        public string VirtualMemory { get; set; }

        /// <summary>
        /// Yes or No, or null when the flag was not read.
        /// </summary>
        public string DisallowOverlappingRotation { get; set; }

        public string DisallowRotationOnConfigChange { get; set; }

        /// <summary>
        /// The raw LogEventOnRecycle text as WMI reported it.
        /// </summary>
        public string LogEvents { get; set; }
    }

    /// <summary>
    /// CPU limit settings of an IIS application pool.
    /// </summary>
    public sealed class ApplicationPoolCpuDetails
    {
        /// <summary>
        /// Unlimited, a percentage such as 75%, or N/A when not read.
        /// </summary>
        public string Limit { get; set; }

        /// <summary>
        /// An action name such as Throttle, or Unknown followed by the number.
        /// </summary>
        public string Action { get; set; }

        public string ResetInterval { get; set; }
    }

    /// <summary>
    /// An application assigned to an IIS application pool.
    /// </summary>
    public sealed class ApplicationAssignment
    {
        /// <summary>
        /// Site name and application path copied from the WMI Application object, or empty strings
        /// when those values were null.
        /// </summary>
        public string SiteName { get; set; }

        public string Path { get; set; }
    }
}
