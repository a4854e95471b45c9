/*
 * Screens server addresses, registry paths, WMI namespaces and local paths, and opens X.509
 * certificate stores so that failures come back as null rather than as exceptions. Each validator
 * trims and normalises its input, tests it against deny patterns and then an allow-list or a
 * character rule, logs any refusal at Error and throws ArgumentException with the caller's
 * parameter name. The UNC and WMI builders validate the server, then their own part, then the
 * joined string. Store opening picks a local or remote route from the validated server name and
 * runs Open on a thread-pool task bounded by a timeout. The caller receives an opened store and
 * must dispose it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using log4net;
using log4net.Core;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Provides security validation utilities to prevent injection attacks and ensure safe parameter handling.
    /// </summary>
    public static class SecurityValidationHelper
    {
        /// <summary>
        /// The logger is named after the class. Debug output sent through LogDebugFormat and
        /// LogDebugIfEnabled appears only when DebugFlag.DebugMode is true. Error, Warn and Info
        /// calls are never gated.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(nameof(SecurityValidationHelper));

        /// <summary>
        /// Registry paths that are allowed for Windows Update monitoring. This whitelist prevents access to sensitive registry locations by default.
        /// </summary>
        private static readonly string[] AllowedRegistryPaths = { @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters", @"SOFTWARE\Microsoft\Updates", @"SYSTEM\CurrentControlSet\Control\Session Manager", @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Services", @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing", @"SOFTWARE\Microsoft\ServerManager", @"SYSTEM\CurrentControlSet\Services", @"SYSTEM\CurrentControlSet\Control\ComputerName" };

        /// <summary>
        /// WMI namespaces that are allowed for monitoring. This whitelist prevents access to sensitive WMI namespaces by default.
        /// </summary>
        private static readonly string[] AllowedWmiNamespaces = { @"root\CimV2", @"root\cimv2", @"root\WebAdministration", @"root\MicrosoftIISv2", @"root\MSCluster", @"root\CIMV2" };

        /// <summary>
        /// Formats and writes a Debug entry only when DebugFlag.DebugMode is true, so the
        /// validators' success messages are dropped in normal runs.
        /// </summary>
        private static void LogDebugFormat(string format, params object[] args)
        {
    if (DebugFlag.DebugMode)
            {
    _log.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// Error and Warn output passes straight through without the debug gate, so every
        /// validation refusal and timeout clamp is always recorded.
        /// </summary>
        private static void LogError(string message)
        {
    _log.Error(message);
        }

        private static void LogWarn(string message)
        {
    _log.Warn(message);
        }

        /// <summary>
        /// Writes Debug output without checking DebugFlag.DebugMode, unlike LogDebugFormat and
        /// LogDebugIfEnabled. The exception is attached only when one is given.
        /// </summary>
        private static void LogDebug(string message, Exception ex = null)
        {
    if (ex != null)
            {
    _log.Debug(message, ex);
            }
    else
            {
    _log.Debug(message);
            }
        }



        /// <summary>
        /// Checks if an address refers to the local machine. Handles localhost, ".", NetBIOS name, and FQDN/loopback cases.
        /// </summary>
        public static bool IsLocalAddress(string address)
        {
    // The null-conditional Trim turns a null address into null instead of throwing. Null, empty,
    // whitespace-only and "." therefore all count as the local machine.
    string trimmedAddress = address?.Trim();
    if (string.IsNullOrEmpty(trimmedAddress) || trimmedAddress == ".")
            {
    return true;
            }
 
    // Both comparisons ignore case, so "LOCALHOST" and "srv1" match on a machine named SRV1.
    if (trimmedAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
    trimmedAddress.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
    return true;
            }
 
 // Handle FQDN or IP
    var domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
    // Builds the fully qualified form from the machine name and the DNS domain reported by
    // IPGlobalProperties. For machine SRV1 in domain ad.example, "srv1.ad.example" matches. When
    // the machine reports no domain, this test is skipped.
    if (!string.IsNullOrEmpty(domainName) && trimmedAddress.Equals($"{Environment.MachineName}.{domainName}", StringComparison.OrdinalIgnoreCase))
            {
    return true;
            }
    if (IPAddress.TryParse(trimmedAddress, out IPAddress parsedIp))
            {
    if (IPAddress.IsLoopback(parsedIp))
                {
    return true;
                }
            }
 
    // Any other name, including aliases or other addresses of this machine, is treated as remote.
    return false;
        }

        /// <summary>
        /// Validates a server address/hostname to ensure it doesn't contain malicious characters or patterns.
        /// </summary>
        public static string ValidateServerAddress(string serverAddress, string parameterName = "serverAddress")
        {
    // Null, empty and whitespace-only input throws before trimming, so callers never get an empty
    // address back.
    if (string.IsNullOrWhiteSpace(serverAddress))
            {
    throw new ArgumentException("Server address cannot be null or empty", parameterName);
            }

            // Remove any leading/trailing whitespace
    serverAddress = serverAddress.Trim();

            // Check for malicious patterns using security validation
    if (!IsValidServerAddress(serverAddress))
            {
    // A rejection by IsValidServerAddress is logged with the trimmed value, then thrown under the
    // parameterName the caller supplied. The UNC and WMI builders pass "serverAddress"; the
    // certificate methods pass the nameof result.
    LogError($"Invalid server address detected: '{serverAddress}' - Contains malicious characters or invalid format");
    throw new ArgumentException($"Server address '{serverAddress}' contains invalid characters or format", parameterName);
            }

            // Additional length validation
    if (serverAddress.Length > 253) // Maximum DNS name length
            {
    // The regular expressions limit the length of each label but not how many labels there are, so
    // this 253-character cap is what bounds the whole name. It runs after the pattern check, so an
    // over-long address that also has bad characters is reported as having invalid characters.
    LogError($"Server address too long: '{serverAddress}' - Exceeds maximum DNS name length");
    throw new ArgumentException($"Server address '{serverAddress}' exceeds maximum length of 253 characters", parameterName);
            }

    LogDebugFormat("Server address validated successfully: '{0}'", serverAddress);
    // Returns the trimmed address, which callers use in place of their own input. For example, "
    // web-01.example.com " comes back as "web-01.example.com".
    return serverAddress;
        }

        /// <summary>
        /// Validates if a server address contains only safe characters for hostname/IP address usage.
        /// </summary>
        private static bool IsValidServerAddress(string serverAddress)
        {
            // Define invalid patterns as regex - each pattern represents a threat
    var invalidPatterns = new[]
            {
                // Malicious characters that could lead to injection attacks
    @"[<>""'&;]",     // XSS/HTML injection characters

                // Path traversal attempts
    @"\.\.[\\/]",     // Directory traversal sequences (.., ../, ..\)

                // UNC path manipulation
    @"\\\\.*\\.*\\",  // Nested UNC path attempts (\\server\..\)

                // Command injection characters
    @"[|`$(){}[\]]",  // Shell command metacharacters

                // Control characters and whitespace that could cause issues
    @"\x00-\x1F",     // ASCII control characters (null, bell, etc.)

                // Invalid domain patterns
    @"^[.\-]",        // Cannot start with dot or hyphen
    @"[.\-]$",        // Cannot end with dot or hyphen
    @"\.\.",          // No consecutive dots (..)
    @"\\\\",          // Double backslashes
    @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$" // Windows reserved names
            };

            // Check against invalid patterns (any match = invalid)
            if (invalidPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(serverAddress, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                return false;

            // Validate against known valid patterns - at least one must match
            var validPatterns = new[]
            {
                // RFC 1123 compliant domain name
                @"^[a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?(\.[a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?)*$",

                // IPv4 address
                @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$",

                // Simple hostname (alphanumeric with hyphens, 1-16 chars)
                @"^[a-zA-Z0-9][a-zA-Z0-9\-]{0,14}[a-zA-Z0-9]?$"
            };

            return validPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(serverAddress, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Validates registry paths to ensure they are within allowed areas and don't contain malicious patterns.
        /// </summary>
        public static string ValidateRegistryPath(string registryPath, string parameterName = "registryPath")
        {
    // Blank input throws first. After that the path is trimmed and forward slashes become
    // backslashes, so "SOFTWARE/Microsoft/Updates" is checked and returned as
    // "SOFTWARE\Microsoft\Updates".
    if (string.IsNullOrWhiteSpace(registryPath))
            {
    throw new ArgumentException("Registry path cannot be null or empty", parameterName);
            }

            // Normalize the path (trim and normalize separators)
    registryPath = registryPath.Trim().Replace('/', '\\');

            // Check if the path starts with an allowed registry path
    var isAllowed = AllowedRegistryPaths.Any(allowedPath => 
                registryPath.Equals(allowedPath, StringComparison.OrdinalIgnoreCase) ||
    registryPath.StartsWith(allowedPath + @"\", StringComparison.OrdinalIgnoreCase));

    // A path is allowed when it equals an AllowedRegistryPaths entry or continues one after a
    // backslash, ignoring case. "system\currentcontrolset\services\W3SVC" passes through the
    // Services entry. "SOFTWARE\Microsoft\UpdatesX" is refused because the prefix must end at a
    // backslash. Hive names such as HKEY_LOCAL_MACHINE are not in the list, so a path that begins
    // with one is refused.
    if (!isAllowed)
            {
    LogError($"Registry path not whitelisted: '{registryPath}' - Access denied for security reasons");
    throw new ArgumentException($"Registry path '{registryPath}' is not allowed for security reasons", parameterName);
            }

            // Check for malicious patterns
    if (!IsValidRegistryPath(registryPath))
            {
    // The whitelist runs first, so even a path with an allowed prefix must still pass
    // IsValidRegistryPath. After its deny patterns, that method accepts only letters, digits,
    // backslashes, underscores and whitespace.
    // "SYSTEM\CurrentControlSet\Services\Tcpip\Parameters" passes, but a subkey with a dot or
    // hyphen, such as "...\Services\My.Service", is rejected here. A trailing backslash is also
    // rejected here.
    LogError($"Invalid registry path detected: '{registryPath}' - Contains malicious characters");
    throw new ArgumentException($"Registry path '{registryPath}' contains invalid characters", parameterName);
            }

    LogDebugFormat("Registry path validated successfully: '{0}'", registryPath);
    // Returns the normalised path, not the caller's original string.
    return registryPath;
        }

        /// <summary>
        /// Validates if a registry path contains only safe characters and patterns.
        /// </summary>
        private static bool IsValidRegistryPath(string registryPath)
        {
            // Define invalid patterns as regex - each pattern represents a threat
    var invalidPatterns = new[]
            {
                // Malicious characters that could lead to injection attacks
    @"[<>""'&;|`$(){}[\]]",  // Shell and HTML injection characters

                // Path traversal attempts in registry context
    @"\.\.\\",             // Directory traversal (..\)

                // Control characters
    @"\x00-\x1F",            // ASCII control characters

                // Path manipulation attempts
    @"\\\\",                 // Double backslashes (\\)
    @"^\\",                  // Cannot start with backslash
    @"\\$"                   // Cannot end with backslash
    };

            // Check against invalid patterns (any match = invalid)
            if (invalidPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(registryPath, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                return false;

            // Valid registry paths contain: alphanumeric, backslashes, underscores and whitespace
            return System.Text.RegularExpressions.Regex.IsMatch(registryPath, @"^[A-Za-z0-9\\_\s]+$", 
                System.Text.RegularExpressions.RegexOptions.None);
        }

        /// <summary>
        /// Constructs a secure UNC path for IIS certificate store access with validation.
        /// </summary>
        public static string ConstructSecureUncPath(string serverAddress, string localPath, string parameterName = "localPath")
        {
    // A blank local path is reported before any server problem. The server is then validated and
    // replaced by its trimmed form, which goes into the result.
    if (string.IsNullOrWhiteSpace(localPath))
            {
    throw new ArgumentException("Local path cannot be null or empty", parameterName);
            }

            // Validate the server address first
    serverAddress = ValidateServerAddress(serverAddress, "serverAddress");

            // Normalize the local path
    localPath = localPath.Trim();

            // Check for malicious patterns in local path
    if (!IsValidLocalPath(localPath))
            {
    // IsValidLocalPath accepts either a drive path ("C:\" or "C:/" followed by anything its deny
    // patterns miss) or a relative path of letters, digits, dots, underscores, hyphens, whitespace
    // and either slash. A leading device name such as "nul\x" is refused, and so is ".." followed
    // by a slash. Characters after a drive prefix are not limited here; the final UNC check limits
    // them.
    LogError($"Invalid local path detected: '{localPath}' - Contains malicious characters or invalid format");
    throw new ArgumentException($"Local path '{localPath}' contains invalid characters or format", parameterName);
            }

            // Construct the UNC path safely
    string uncPath;
    // Drive paths become administrative-share paths. On server "web01", "C:\inetpub\wwwroot"
    // becomes "\\web01\C$\inetpub\wwwroot": Substring(3) drops "C:\" and the letter is re-added
    // with "$". The Length >= 3 test keeps Substring in range. A bare "C:" never gets this far,
    // because IsValidLocalPath requires a separator after the colon.
    if (Path.IsPathRooted(localPath) && localPath.Length >= 3 && localPath[1] == ':')
            {
    char driveLetter = localPath[0];
    string pathWithoutDrive = localPath.Substring(3);
                
    if (!char.IsLetter(driveLetter))
                {
    throw new ArgumentException($"Invalid drive letter in path: '{localPath}'", parameterName);
                }
                
    uncPath = $@"\\{serverAddress}\{driveLetter}$\{pathWithoutDrive}";
            }
    else
            {
    // Any other accepted path is appended as a share path, so "Reports\Daily" becomes
    // "\\web01\Reports\Daily".
    uncPath = $@"\\{serverAddress}\{localPath}";
            }

            // Final validation of the constructed UNC path
    if (!IsValidUncPath(uncPath))
            {
    // The joined string is checked again because the drive branch lets any character through. The
    // allow pattern takes letters, digits, dots and hyphens for the server, then letters, digits,
    // "$", ".", "_", "-", whitespace and backslashes. "C:/a" gives "\\web01\C$\a" and passes, but
    // "C:\a/b" is refused for its later forward slash. A local path starting with two backslashes
    // is refused because it yields three backslashes in a row.
    LogError($"Constructed UNC path is invalid: '{uncPath}' - Security validation failed");
    throw new ArgumentException($"Constructed UNC path '{uncPath}' failed security validation", parameterName);
            }

    LogDebugFormat("Secure UNC path constructed successfully: '{0}'", uncPath);
    // Returns only the UNC string; nothing on the server is accessed here.
    return uncPath;
        }

        /// <summary>
        /// Validates if a local path component contains only safe characters.
        /// </summary>
        private static bool IsValidLocalPath(string localPath)
        {
            // Define invalid patterns as regex - each pattern represents a threat
    var invalidPatterns = new[]
            {
                // Malicious characters that could lead to injection attacks
    @"[<>""'&;|`]",          // Shell and HTML injection characters

                // Path traversal attempts
    @"\.\.[\\/]",            // Directory traversal sequences (.., ../, ..\)

                // Control characters
    @"\x00-\x1F",            // ASCII control characters

                // Windows reserved names
    @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])(\\|$)" // Reserved names at the start of the path
    };

            // Check against invalid patterns (any match = invalid)
            if (invalidPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(localPath, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                return false;

            // Valid cases: drive letter path (e.g., C:\) or simple relative path
            return System.Text.RegularExpressions.Regex.IsMatch(localPath, 
                @"^[a-zA-Z]:[\\\/].*$|^[a-zA-Z0-9._\-\s\\\/]+$", 
                System.Text.RegularExpressions.RegexOptions.None);
        }

        /// <summary>
        /// Validates if a UNC path is safe and well-formed.
        /// </summary>
        private static bool IsValidUncPath(string uncPath)
        {
            // Define invalid patterns as regex - each pattern represents a threat
    var invalidPatterns = new[]
            {
                // Malicious characters that could lead to injection attacks
    @"[<>""'&;|`]",          // Shell and HTML injection characters

                // Path traversal attempts
    @"\.\.[\\/]",            // Directory traversal sequences (.., ../, ..\)

                // Control characters
    @"\x00-\x1F",            // ASCII control characters

                // UNC path manipulation
    @"\\\\\\"                // Triple backslashes (\\\)
            };

            // Check against invalid patterns (any match = invalid)
            if (invalidPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(uncPath, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                return false;

            // Valid UNC path starts with \\ and contains server name followed by share name (allow $ for admin shares)
            return System.Text.RegularExpressions.Regex.IsMatch(uncPath, 
                @"^\\\\[a-zA-Z0-9\.\-]+\\[a-zA-Z0-9$._\-\s\\]+$", 
                System.Text.RegularExpressions.RegexOptions.None);
        }

        /// <summary>
        /// Constructs a secure WMI connection string with validation for remote access.
        /// </summary>
        public static string ConstructSecureWmiConnectionString(string serverAddress, string wmiNamespace, string parameterName = "wmiNamespace")
        {
            // Validate the server address first
    serverAddress = ValidateServerAddress(serverAddress, "serverAddress");

    // The server has already been validated above, so a bad server is reported under
    // "serverAddress" before any namespace problem. A blank namespace is reported under
    // parameterName, and a non-blank one is then trimmed with forward slashes turned into
    // backslashes.
    if (string.IsNullOrWhiteSpace(wmiNamespace))
            {
    throw new ArgumentException("WMI namespace cannot be null or empty", parameterName);
            }

            // Normalize the WMI namespace (trim and normalize separators)
    wmiNamespace = wmiNamespace.Trim().Replace('/', '\\');

            // Check if the namespace matches an allowed WMI namespace
    var isAllowed = AllowedWmiNamespaces.Any(allowedNamespace => 
                wmiNamespace.Equals(allowedNamespace, StringComparison.OrdinalIgnoreCase));

    // The namespace must equal an AllowedWmiNamespaces entry apart from case. There is no prefix
    // matching, so "root\cimv2\Security" is refused. Because case is ignored, the differently
    // cased root\CimV2 entries all accept the same inputs. The caller's casing is kept in the
    // result.
    if (!isAllowed)
            {
    LogError($"WMI namespace not whitelisted: '{wmiNamespace}' - Access denied for security reasons");
    throw new ArgumentException($"WMI namespace '{wmiNamespace}' is not allowed for security reasons", parameterName);
            }

            // Check for malicious patterns
    if (!IsValidWmiNamespace(wmiNamespace))
            {
    // IsValidWmiNamespace allows only letters, digits, underscores and single backslashes, with no
    // backslash at either end. Every whitelisted entry meets this rule.
    LogError($"Invalid WMI namespace detected: '{wmiNamespace}' - Contains malicious characters");
    throw new ArgumentException($"WMI namespace '{wmiNamespace}' contains invalid characters", parameterName);
            }

            // Construct the connection string safely
    var connectionString = $@"\\{serverAddress}\{wmiNamespace}";

            // Final validation of the constructed WMI connection string
    if (!IsValidWmiConnectionString(connectionString))
            {
    // The joined string must be "\\", a server of letters, digits, dots and hyphens, one
    // backslash, then letters, digits, underscores and backslashes. For example, "web01" with
    // "root/WebAdministration" gives "\\web01\root\WebAdministration".
    LogError($"Constructed WMI connection string is invalid: '{connectionString}' - Security validation failed");
    throw new ArgumentException($"Constructed WMI connection string '{connectionString}' failed security validation", parameterName);
            }

    LogDebugFormat("Secure WMI connection string constructed successfully: '{0}'", connectionString);
    // Returns the path string only; no WMI connection is made here.
    return connectionString;
        }

        /// <summary>
        /// Validates if a WMI namespace contains only safe characters.
        /// </summary>
        private static bool IsValidWmiNamespace(string wmiNamespace)
        {
            // Define invalid patterns as regex - each pattern represents a threat
    var invalidPatterns = new[]
            {
                // Malicious characters that could lead to injection attacks
    @"[<>""'&;|`$(){}[\]]",  // Shell and HTML injection characters

                // Path traversal attempts in WMI namespace context
    @"\.\.\\",             // Directory traversal (..\)

                // Control characters
    @"\x00-\x1F",            // ASCII control characters

                // Namespace manipulation attempts
    @"\\\\",                 // Double backslashes (\\)
    @"^\\",                  // Cannot start with backslash
    @"\\$"                   // Cannot end with backslash
    };

            // Check against invalid patterns (any match = invalid)
            if (invalidPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(wmiNamespace, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                return false;

            // Valid WMI namespaces contain alphanumeric characters and underscores, separated by backslashes
            return System.Text.RegularExpressions.Regex.IsMatch(wmiNamespace, @"^[A-Za-z0-9\\_]+$", 
                System.Text.RegularExpressions.RegexOptions.None);
        }

        /// <summary>
        /// Validates if a WMI connection string is safe and well-formed.
        /// </summary>
        private static bool IsValidWmiConnectionString(string wmiConnectionString)
        {
            // Define invalid patterns as regex - each pattern represents a threat
    var invalidPatterns = new[]
            {
                // Malicious characters that could lead to injection attacks
    @"[<>""'&;|`]",          // Shell and HTML injection characters

                // Path traversal attempts
    @"\.\.[\\/]",            // Directory traversal sequences (.., ../, ..\)

                // Control characters
    @"\x00-\x1F",            // ASCII control characters

                // WMI connection string manipulation
    @"\\\\\\"                // Triple backslashes (\\\)
            };

            // Check against invalid patterns (any match = invalid)
            if (invalidPatterns.Any(pattern => 
                System.Text.RegularExpressions.Regex.IsMatch(wmiConnectionString, pattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                return false;

            // Valid WMI connection string starts with \\ and contains server name followed by namespace
            return System.Text.RegularExpressions.Regex.IsMatch(wmiConnectionString, 
                @"^\\\\[a-zA-Z0-9\.\-]+\\[a-zA-Z0-9\\_]+$", 
                System.Text.RegularExpressions.RegexOptions.None);
        }



        /// <summary>
        /// Safely opens a certificate store with proper cleanup on failure - accepts StoreName enum
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Store? OpenCertificateStoreSafely(
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs = 5000)
        {
            // The store is declared outside the try so the catch can dispose one that was
            // constructed but never handed back. Callers receive either an opened store they must
            // dispose or null.
            System.Security.Cryptography.X509Certificates.X509Store? store = null;
            try
            {
                LogDebugIfEnabled($"Opening certificate store '{storeName}' at {storeLocation} (timeout: {timeoutMs}ms)");

                // Opening happens in OpenCertificateStoreInternal, which disposes the store itself
                // on timeout or failure. The catch below covers exceptions from construction or
                // from that call. SafeDisposeStore swallows any disposal error, so the catch
                // cannot throw from there.
                store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, storeLocation);
                return OpenCertificateStoreInternal(store, storeName.ToString(), storeLocation, timeoutMs);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeName}' at {storeLocation}: {ex.Message}");
                SafeDisposeStore(store);
                return null;
            }
        }

        /// <summary>
        /// Safely opens a certificate store with proper cleanup on failure - accepts string for custom stores
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Store? OpenCertificateStoreSafely(
            string storeNameString,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs = 5000)
        {
            // Same flow as the StoreName overload, but takes a free-form store name such as
            // "WebHosting". That string is also the display name in every log line.
            System.Security.Cryptography.X509Certificates.X509Store? store = null;
            try
            {
                LogDebugIfEnabled($"Opening certificate store '{storeNameString}' at {storeLocation} (timeout: {timeoutMs}ms)");

                store = new System.Security.Cryptography.X509Certificates.X509Store(storeNameString, storeLocation);
                return OpenCertificateStoreInternal(store, storeNameString, storeLocation, timeoutMs);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeNameString}' at {storeLocation}: {ex.Message}");
                SafeDisposeStore(store);
                return null;
            }
        }

        /// <summary>
        /// Shared by both OpenCertificateStoreSafely overloads. On success it returns the opened
        /// store; on timeout or failure it disposes the store and returns null despite the
        /// non-nullable signature, so callers must check for null.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store OpenCertificateStoreInternal(
            System.Security.Cryptography.X509Certificates.X509Store store,
            string storeNameDisplay,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs)
        {
            try
            {
                // Determine the appropriate OpenFlags based on the execution environment
                var openFlags = System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly;

                // In automated test environments, be explicit about interaction
                if (IsAutomatedTestEnvironment())
                {
                    // Test detection only adds this log line. openFlags stays OpenExistingOnly in
                    // every environment, which opens the store read-only and fails rather than
                    // creating a store that is missing.
                    LogDebugIfEnabled($"Automated test environment detected - using non-interactive certificate store access");
                    // OpenExistingOnly doesn't request creation permissions, avoiding UI prompts
                    // This is the correct flag for service accounts like NETWORK SERVICE
                }

                // Capture NDC from the calling thread so it propagates to the thread-pool thread used
                // for the timeout wrapper.
                var ndcContext = NdcScope.Capture();
                // Open runs on a thread-pool task so the caller can stop waiting after timeoutMs
                // instead of blocking on a slow store.
                var openTask = System.Threading.Tasks.Task.Run(() =>
                {
                    using (log4net.NDC.Push(ndcContext))
                    {
                        try
                        {
                            store.Open(openFlags);
                        }
                        catch (System.Security.Cryptography.CryptographicException ex)
                        {
                            // Expected for store names the current user account does not have
                            // read permissions for (e.g., CA store for a standard user account).
                            // This is not an error condition — log at Debug only.
                            LogDebugIfEnabled($"Certificate store '{storeNameDisplay}' at {storeLocation} not accessible: {ex.Message}");
                            // Rethrowing faults the task, so the failure reaches the checks after
                            // the wait instead of vanishing inside the task.
                            throw;
                        }
                    }
                });

                // On timeout null is returned and the store is disposed once the task ends. The
                // task is not cancelled and may still finish later on its thread.
                if (!openTask.Wait(timeoutMs))
                {
                    LogWarn($"Timeout opening certificate store '{storeNameDisplay}' at {storeLocation} after {timeoutMs}ms");
                    openTask.ContinueWith(_ => SafeDisposeStore(store));
                    return null!;
                }

                // A faulted open, whether seen here or raised by Wait into the outer catch, ends
                // the same way: the store is disposed and null is returned.
                if (openTask.Exception != null)
                {
                    LogDebugIfEnabled($"Cannot open certificate store '{storeNameDisplay}' at {storeLocation}: {openTask.Exception.GetBaseException().Message}");
                    SafeDisposeStore(store);
                    return null!;
                }

                LogDebugIfEnabled($"Successfully opened certificate store '{storeNameDisplay}' at {storeLocation}");
                // Ownership of the opened store passes to the caller here.
                return store;
            }
            catch (System.Exception ex)
            {
                // Any other exception, such as one raised while waiting, is logged at Debug only,
                // and the store is disposed before null is returned.
                LogDebugIfEnabled($"Failed to open certificate store '{storeNameDisplay}' at {storeLocation}: {ex.Message}");
                SafeDisposeStore(store);
                return null!;
            }
        }

        /// <summary>
        /// Debug helper used by the certificate code. It drops the message unless
        /// DebugFlag.DebugMode is true and attaches the exception only when one is given.
        /// </summary>
        private static void LogDebugIfEnabled(string message, System.Exception ex = null!)
        {
            // Only log debug messages if debug mode is enabled via DebugFlag
    if (!DebugFlag.DebugMode)
            {
    return;
            }
    if (ex == null)
            {
    _log.Debug(message);
                return;
            }
    _log.Debug(message, ex);
        }

        /// <summary>
        /// Safely opens a remote certificate store with proper cleanup on failure
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Store? OpenRemoteCertificateStoreSafely(
            string serverAddress,
            string storeNameString,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs = 5000)
        {
            // Any exception, including the ArgumentException from a rejected address, is caught
            // below and turned into null. A bad address therefore yields null rather than an
            // exception.
            try
            {
                // Validate server address
    var validatedAddress = string.Equals(serverAddress?.Trim(), "::1", StringComparison.Ordinal) ? "::1" : ValidateServerAddress(serverAddress, nameof(serverAddress));

                // Check for localhost/local server
    var hostname = validatedAddress.Trim();
    // Only these exact names take the local route. Unlike IsLocalAddress, a fully qualified name
    // of this machine or "." goes down the remote route or fails validation.
    if (hostname.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals(System.Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals("::1", StringComparison.OrdinalIgnoreCase))
                {
    // Local names open the named store at the caller's storeLocation through the timed local open.
    return OpenCertificateStoreSafely(storeNameString, storeLocation, timeoutMs);
                }

                // Other names go to TryOpenRemoteCustomStore with the store name and location
                // unchanged; no local store is tried.
                return TryOpenRemoteCustomStore(validatedAddress, storeNameString, storeLocation, timeoutMs);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Failed to open custom certificate store '{storeNameString}' at {storeLocation} for {serverAddress}: {ex.Message}", ex);
    return null;
            }
        }

        /// <summary>
        /// Safely opens a remote certificate store with proper cleanup on failure
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Store? OpenRemoteCertificateStoreSafely(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs = 5000)
        {
            try
            {
                // Validate server address
    var validatedAddress = string.Equals(serverAddress?.Trim(), "::1", StringComparison.Ordinal) ? "::1" : ValidateServerAddress(serverAddress, nameof(serverAddress));

                // Check for localhost/local server
    var hostname = validatedAddress.Trim();
    // Same local test as the string overload. Here, though, the local route ignores timeoutMs, and
    // the remote route uses LocalMachine only.
    if (hostname.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals(System.Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals("::1", StringComparison.OrdinalIgnoreCase))
                {
    // The local open has no timeout. It chooses CurrentUser only for AddressBook and LocalMachine
    // for every other store.
    return OpenLocalCertificateStoreSafely(storeName);
                }

                // Remote route: AddressBook returns null without any attempt, and other stores try
                // the server's LocalMachine store.
                return OpenRemoteCertificateStoreWithFallback(validatedAddress, storeName, timeoutMs);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeName}' for {serverAddress}: {ex.Message}", ex);
    return null;
            }
        }

        /// <summary>
        /// Safely opens a remote CurrentUser certificate store with proper cleanup on failure.
        /// Use this for IIS package monitoring where certificates are installed in the installing user's profile.
        /// </summary>
        public static System.Security.Cryptography.X509Certificates.X509Store? OpenRemoteCurrentUserCertificateStoreSafely(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs = 5000)
        {
            try
            {
                // Validate server address
    var validatedAddress = string.Equals(serverAddress?.Trim(), "::1", StringComparison.Ordinal) ? "::1" : ValidateServerAddress(serverAddress, nameof(serverAddress));

                // Check for localhost/local server
    var hostname = validatedAddress.Trim();
    // The local route opens the CurrentUser store of the account running this process. The remote
    // route asks the server for its CurrentUser store.
    if (hostname.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals(System.Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
    hostname.Equals("::1", StringComparison.OrdinalIgnoreCase))
                {
    return OpenLocalCurrentUserCertificateStoreSafely(storeName);
                }

                return OpenRemoteCurrentUserCertificateStoreWithFallback(validatedAddress, storeName, timeoutMs);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Failed to open CurrentUser certificate store '{storeName}' for {serverAddress}: {ex.Message}", ex);
    return null;
            }
        }

        /// <summary>
        /// Opens directly on the calling thread with no timeout or impersonation. AddressBook maps
        /// to CurrentUser and every other StoreName maps to LocalMachine.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? OpenLocalCertificateStoreSafely(System.Security.Cryptography.X509Certificates.StoreName storeName)
        {
            try
            {
                var storeLocation = storeName == System.Security.Cryptography.X509Certificates.StoreName.AddressBook
                    ? System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser
                    : System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;

                LogDebugIfEnabled($"Opening local certificate store '{storeName}' at {storeLocation}");

                var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, storeLocation);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                return store;
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Cannot open local certificate store '{storeName}': {ex.Message}", ex);
                // Failures are logged at Debug only and returned as null.
                return null!;
            }
        }

        /// <summary>
        /// AddressBook skips the remote attempt entirely and ends with null. Other store names
        /// return the remote store when it opens, and null otherwise.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? OpenRemoteCertificateStoreWithFallback(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs)
        {
            // For non-AddressBook stores, try remote LocalMachine first
            if (storeName != System.Security.Cryptography.X509Certificates.StoreName.AddressBook)
            {
                var remoteStore = TryOpenRemoteLocalMachineStore(serverAddress, storeName, timeoutMs);
                if (remoteStore != null)
                {
                    return remoteStore;
                }
            }

            // Remote access failed or not available for this store type
            // IMPORTANT: Do NOT fall back to local store when monitoring a remote server
            // - certificates must be checked on the target server, not locally on the monitoring machine
            LogDebugIfEnabled($"Remote certificate store '{storeName}' on {serverAddress} could not be accessed - may be due to network connectivity, permissions, or CurrentUser store limitation");
            return null;
        }

        private static System.Security.Cryptography.X509Certificates.X509Store? OpenRemoteCurrentUserCertificateStoreWithFallback(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs)
        {
            // For CurrentUser store, ONLY try remote access - NO fallback to local
            // This is critical for IIS package monitoring where certificates are installed in the target server's user profile
            var remoteStore = TryOpenRemoteCurrentUserStore(serverAddress, storeName, timeoutMs);
            // Returns the remote CurrentUser store as soon as it opens. Any failure has already
            // been logged at Warn or Error by TryOpenRemoteCurrentUserStore.
            if (remoteStore != null)
            {
                return remoteStore;
            }

            // Remote access failed - do NOT fall back to local store
            // Certificates must be checked on the target server, not locally on the monitoring machine
            LogDebugIfEnabled($"Remote CurrentUser certificate store '{storeName}' on {serverAddress} could not be accessed - may be due to network connectivity or permissions");
            return null;
        }

        /// <summary>
        /// Opens the CurrentUser store of the account this process runs as, on the calling thread,
        /// with no timeout.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? OpenLocalCurrentUserCertificateStoreSafely(System.Security.Cryptography.X509Certificates.StoreName storeName)
        {
            try
            {
                LogDebugIfEnabled($"Opening local CurrentUser certificate store '{storeName}'");

                var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                return store;
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Cannot open local CurrentUser certificate store '{storeName}': {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a store path from the server and store name and opens it at LocalMachine through
        /// the timed, impersonated open. Any failure gives null.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? TryOpenRemoteLocalMachineStore(string serverAddress, System.Security.Cryptography.X509Certificates.StoreName storeName, int timeoutMs)
        {
            try
            {
                // StoreName.CertificateAuthority is mapped to "CA", the system's name for that
                // store. Every other value uses its enum text, so StoreName.My gives "My".
                var storeNameString = storeName == System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority
                    ? "CA"
                    : storeName.ToString();

                var remotePath = $"\\\\{serverAddress}\\{storeNameString}";
                LogDebugIfEnabled("Attempting to open remote certificate store at " + remotePath);

                // Construction and opening are separate steps. A construction failure needs no
                // disposal, while an open failure does.
                var remoteStore = TryCreateRemoteCertificateStore(remotePath);
                if (remoteStore == null)
                {
    return null;
                }

                // On failure the store is disposed before null is returned; on success the caller
                // owns it.
                if (!TryOpenRemoteStoreWithTimeout(remoteStore, remotePath, timeoutMs))
                {
                    SafeDisposeStore(remoteStore);
    return null;
                }

                LogDebugIfEnabled("Successfully opened remote certificate store " + remotePath);
                return remoteStore;
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Failed to open remote LocalMachine certificate store {storeName} on {serverAddress}: {ex.Message}", ex);
    return null;
            }
        }

        /// <summary>
        /// Same steps as TryOpenRemoteLocalMachineStore, but at StoreLocation.CurrentUser. Progress
        /// is logged at Info, Warn and Error whatever the debug flag says.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? TryOpenRemoteCurrentUserStore(string serverAddress, System.Security.Cryptography.X509Certificates.StoreName storeName, int timeoutMs)
        {
            try
            {
                var storeNameString = storeName == System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority
                    ? "CA"
                    : storeName.ToString();

                var remotePath = $"\\\\{serverAddress}\\{storeNameString}";
                LogDebugIfEnabled("Attempting to open remote CurrentUser certificate store at " + remotePath);

                _log.InfoFormat("Opening remote CurrentUser store: Server='{0}', Store='{1}', Path='{2}'",
                    serverAddress, storeName, remotePath);

                var remoteStore = TryCreateRemoteCurrentUserCertificateStore(remotePath);
                if (remoteStore == null)
                {
                    _log.WarnFormat("Failed to create remote CurrentUser certificate store object for {0}", remotePath);
                    return null;
                }

                if (!TryOpenRemoteStoreWithTimeout(remoteStore, remotePath, timeoutMs))
                {
                    _log.WarnFormat("Failed to open remote CurrentUser certificate store {0} within {1}ms timeout", remotePath, timeoutMs);
                    SafeDisposeStore(remoteStore);
                    return null;
                }

                LogDebugIfEnabled("Successfully opened remote CurrentUser certificate store " + remotePath);
                // Certificates.Count is read after a successful open only for this Info line.
                _log.InfoFormat("Successfully opened remote CurrentUser store {0}, certificate count: {1}", remotePath, remoteStore.Certificates.Count);
                return remoteStore;
            }
            catch (System.Exception ex)
            {
                // The exception is logged at Error, and again at Debug when the debug flag is on,
                // then turned into null.
                _log.Error($"Exception opening remote CurrentUser certificate store {storeName} on {serverAddress}: {ex.Message}", ex);
                LogDebugIfEnabled($"Failed to open remote CurrentUser certificate store {storeName} on {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Wraps construction so an exception from the X509Store constructor becomes null. The
        /// store is not opened here.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? TryCreateRemoteCertificateStore(string remotePath)
        {
            try
            {
                return new System.Security.Cryptography.X509Certificates.X509Store(remotePath, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled("Cannot create remote certificate store " + remotePath + ": " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// CurrentUser counterpart of TryCreateRemoteCertificateStore, with the same
        /// null-on-exception behaviour.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? TryCreateRemoteCurrentUserCertificateStore(string remotePath)
        {
            try
            {
                return new System.Security.Cryptography.X509Certificates.X509Store(remotePath, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled("Cannot create remote CurrentUser certificate store " + remotePath + ": " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Handles free-form store names. The path is "\\", the server, "\" and the store name,
        /// such as "\\web01\WebHosting". storeLocation is passed through, so the same name can
        /// target either location on the server.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store? TryOpenRemoteCustomStore(string serverAddress, string storeNameString, System.Security.Cryptography.X509Certificates.StoreLocation storeLocation, int timeoutMs)
        {
            try
            {
                var remotePath = $"\\\\{serverAddress}\\{storeNameString}";
                LogDebugIfEnabled($"Attempting to open remote custom certificate store at {remotePath} ({storeLocation})");

                System.Security.Cryptography.X509Certificates.X509Store? remoteStore = null;
                // The inner try keeps a construction failure, where nothing needs disposing, apart
                // from an open failure, where the store is disposed below.
                try
                {
                    remoteStore = new System.Security.Cryptography.X509Certificates.X509Store(remotePath, storeLocation);
                }
                catch (System.Exception ex)
                {
                    LogDebugIfEnabled("Cannot create remote custom certificate store " + remotePath + ": " + ex.Message, ex);
                    return null;
                }

                if (!TryOpenRemoteStoreWithTimeout(remoteStore, remotePath, timeoutMs))
                {
                    SafeDisposeStore(remoteStore);
                    return null;
                }

                LogDebugIfEnabled("Successfully opened remote custom certificate store " + remotePath);
                return remoteStore;
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled("Failed to open remote custom certificate store " + storeNameString + " on " + serverAddress + ": " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Opens an already constructed store on a thread-pool task within timeoutMs and reports
        /// success as a bool. The store stays open on true; on false the caller disposes it.
        /// </summary>
        private static bool TryOpenRemoteStoreWithTimeout(System.Security.Cryptography.X509Certificates.X509Store store, string remotePath, int timeoutMs)
        {
            try
            {
                // Use WindowsIdentity.RunImpersonated on the thread that calls Open so the caller's
                // impersonation context covers the actual Open() call on the thread-pool thread.
                // WindowsIdentity implements IDisposable: using releases the Win32 token handle.
                var callerIdentity = System.Security.Principal.WindowsIdentity.GetCurrent(true);

                // Capture NDC from the calling thread so it propagates to the thread-pool thread used
                // for the timeout wrapper.
                var ndcContext = NdcScope.Capture();
                // The task body catches its own exceptions, so openFailed carries failures out of
                // it. It is read only after Wait has returned true.
                var openFailed = false;
                var openTask = System.Threading.Tasks.Task.Run(() =>
                {
                    // The task disposes the identity when it finishes, so its token stays valid
                    // for RunImpersonated even after the caller has stopped waiting. A null
                    // identity in a using block is allowed.
                    using (callerIdentity)
                    using (log4net.NDC.Push(ndcContext))
                    {
                        try
                        {
                            // WindowsIdentity.GetCurrent(true) returns null when the calling
                            // thread is not impersonating; Open then runs under the process
                            // identity. Otherwise the captured token is reapplied around Open with
                            // RunImpersonated.
                            if (callerIdentity != null)
                            {
                                System.Security.Principal.WindowsIdentity.RunImpersonated(
                                    callerIdentity.AccessToken,
                                    () => store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly));
                            }
                            else
                            {
                                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                            }
                        }
                        catch (System.Security.Cryptography.CryptographicException ex)
                        {
                            // Indicates the local/remote machine itself cannot open the store
                            // (missing service or IIS not installed).
                            var message = "Remote certificate store " + remotePath + " is not accessible: " + ex.Message;

                            // For any path containing "WebHosting", ignoring case, the message
                            // gains a hint about IIS. The open still just counts as failed.
                            if (remotePath.IndexOf("WebHosting", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                message += " - This is typically caused by IIS not being installed on the remote server. " +
                                          "Solution: Remove IIS/WebHosting certificate monitoring from this server's group configuration.";
                            }

                            // Remote open failures are logged at Error, unlike the local timed
                            // open, which logs them at Debug only.
                            _log.Error(message, ex);
                            openFailed = true;
                        }
                        catch (System.Exception ex)
                        {
                            _log.Error($"Unexpected error opening remote certificate store {remotePath}: {ex.Message}", ex);
                            openFailed = true;
                        }
                    }
                });

                // On timeout this returns false while the task may still be running. The caller
                // disposes the store, and it is disposed again once the task ends.
                if (!openTask.Wait(timeoutMs))
                {
                    _log.Error($"Timeout opening remote certificate store {remotePath} after {timeoutMs}ms - This may indicate network issues or the server is unreachable. Verify network connectivity and firewall settings.");
                    openTask.ContinueWith(_ => SafeDisposeStore(store));
    return false;
                }

                // A fault of the task itself is logged at Error with the same WebHosting hint and
                // reported as failure.
                if (openTask.Exception != null)
                {
                    var baseException = openTask.Exception.GetBaseException();
                    var errorMessage = "Could not open remote certificate store " + remotePath + ": " + baseException.Message;
                    if (remotePath.IndexOf("WebHosting", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        errorMessage += " - WebHosting store requires IIS to be installed. Solution: Remove WebHosting certificate monitoring from this server's group configuration.";
                    }
                    _log.Error(errorMessage, baseException);
    return false;
                }

    // True only when Open finished within the timeout without raising an exception.
    return !openFailed;
            }
            catch (System.Exception ex)
            {
                // Exceptions raised before the task starts, or by waiting on it, are logged at
                // Debug only and reported as failure.
                LogDebugIfEnabled($"Task execution failed for remote certificate store {remotePath}: {ex.Message}", ex);
    return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current execution environment is an automated test environment.
        /// </summary>
        public static bool IsAutomatedTestEnvironment()
        {
            // Check for common test runner indicators
            var testEnvironmentIndicators = new[]
            {
                "XUNIT_RUNNER",
                "VSTEST_HOST_DEBUG",
                "DOTNET_TEST",
                "NUNIT_FRAMEWORK",
                "MSTEST_RUNNER"
            };

            // The first of these environment variables found with a non-empty value marks a test
            // run and ends the search.
            foreach (var env in testEnvironmentIndicators)
            {
    if (!string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(env)))
                {
    LogDebugIfEnabled($"Test environment detected via {env}");
    return true;
                }
            }

            // Check for test runner processes
var processName = Process.GetCurrentProcess().ProcessName.ToLowerInvariant();
            // The process name is lower-cased and tested by substring, so names such as "dotnet"
            // or "mytests" count as test runners.
            if (new[] { "test", "xunit", "nunit", "mstest", "dotnet" }.Any(name => processName.Contains(name)))
            {
    LogDebugIfEnabled($"Test environment detected via process name: {processName}");
    return true;
            }

            // Check for test-related domain patterns
    var domain = AppDomain.CurrentDomain.FriendlyName.ToLowerInvariant();
    // Last check: the AppDomain friendly name, also lower-cased and tested by substring.
    if (domain.Contains("test") || domain.Contains("xunit"))
            {
    LogDebugIfEnabled($"Test environment detected via domain name: {domain}");
    return true;
            }

    // False only when all three checks miss. Within this class the result only adds a log line in
    // OpenCertificateStoreInternal.
    return false;
        }

        /// <summary>
        /// Validates a calculated timeout value to ensure it's reasonable.
        /// Returns the minimum for non-positive or too small values, the maximum for too large values, otherwise the original value.
        /// </summary>
        public static int ValidateTimeout(int calculatedTimeout, int minimumTimeout = 100, int maximumTimeout = 30000)
        {
            // The order matters: non-positive values go straight to the minimum, then the maximum
            // cap applies, then the minimum floor. With the defaults, -5 and 0 give 100, 50 gives
            // 100, 45000 gives 30000, and 2000 is returned unchanged. Each adjustment is logged at
            // Warn.
            if (calculatedTimeout <= 0)
            {
                LogWarn($"Calculated timeout was {calculatedTimeout}ms, using minimum {minimumTimeout}ms");
                return minimumTimeout;
            }

            if (calculatedTimeout > maximumTimeout)
            {
                LogWarn($"Calculated timeout was {calculatedTimeout}ms, limiting to maximum {maximumTimeout}ms");
                return maximumTimeout;
            }

            if (calculatedTimeout < minimumTimeout)
            {
                LogWarn($"Calculated timeout was {calculatedTimeout}ms, using minimum {minimumTimeout}ms");
                return minimumTimeout;
            }

            return calculatedTimeout;
        }

        // Helper methods for safe disposal
        public static void SafeDisposeStore(System.Security.Cryptography.X509Certificates.X509Store store)
        {
            // Null-tolerant disposal that logs and swallows any exception, so it can run inside
            // catch blocks without hiding the original failure.
            try
            {
    store?.Dispose();
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Exception disposing certificate store: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Same null-tolerant, exception-swallowing disposal as SafeDisposeStore, for X509Chain
        /// instances.
        /// </summary>
        public static void SafeDisposeChain(System.Security.Cryptography.X509Certificates.X509Chain chain)
        {
            try
            {
                chain?.Dispose();
            }
            catch (System.Exception ex)
            {
                LogDebugIfEnabled($"Exception disposing certificate chain: {ex.Message}", ex);
            }
        }
    }
}
