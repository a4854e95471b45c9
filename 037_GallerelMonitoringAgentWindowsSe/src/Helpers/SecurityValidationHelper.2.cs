using log4net;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Security validation helper for preventing path and command injection
    /// </summary>
    public static class SecurityValidationHelper
    {
        #region " Private fields "

        /// <summary>
        /// All messages from this class share one named logger, so log4net configuration for
        /// "SecurityValidationHelper" controls them all.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("SecurityValidationHelper");

        // Whitelist of allowed registry paths for security
        private static readonly string[] AllowedRegistryPaths = new[]
        {
            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion",
            @"SYSTEM\CurrentControlSet\Services\W3SVC\Parameters",
            @"SOFTWARE\Microsoft\Updates",
            @"SYSTEM\CurrentControlSet\Control\Session Manager",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Services",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing",
            @"SOFTWARE\Microsoft\ServerManager",
            @"SYSTEM\CurrentControlSet\Services",
            @"SYSTEM\CurrentControlSet\Control\ComputerName"
        };

        // Whitelist of allowed WMI namespaces
        private static readonly string[] AllowedWmiNamespaces = new[]
        {
            @"root\CimV2",
            @"root\cimv2",
            @"root\WebAdministration",
            @"root\MicrosoftIISv2",
            @"root\MSCluster",
            @"root\CIMV2"
        };

        #endregion

        #region " Logging helpers "

        /// <summary>
        /// Conditional debug logging - only when DebugFlag.DebugMode is true
        /// </summary>
        private static void LogDebugFormat(string format, params object[] args)
        {
            // Debug output from validation appears only when DebugFlag.DebugMode is set; errors
            // and warnings are logged regardless.
            if (DebugFlag.DebugMode)
            {
                _log.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// Error logging - always logged
        /// </summary>
        private static void LogError(string message)
        {
            _log.Error(message);
        }

        /// <summary>
        /// Warning logging - always logged
        /// </summary>
        private static void LogWarn(string message)
        {
            _log.Warn(message);
        }

        /// <summary>
        /// Debug logging - always logged
        /// </summary>
        private static void LogDebug(string message, Exception ex = null)
        {
            // Unlike LogDebugFormat, this does not check DebugFlag.DebugMode, so the level
            // configured in log4net alone decides whether it is written.
            if (ex != null)
            {
                _log.Debug(message, ex);
                return;
            }

            _log.Debug(message);
        }

        #endregion

        #region " Server address validation "

        /// <summary>
        /// Validates a server address to prevent UNC path injection
        /// </summary>
        /// <param name="serverAddress">Server address to validate</param>
        /// <param name="parameterName">Parameter name for error messages</param>
        /// <returns>Validated server address</returns>
        /// <exception cref="ArgumentException">Thrown when server address fails validation</exception>
        public static string ValidateServerAddress(string serverAddress, string parameterName = "serverAddress")
        {
            // Null and whitespace-only input is rejected before trimming, and this case is not
            // logged. Everything after this point works on the trimmed value, and the trimmed
            // value is what gets returned.
            if (string.IsNullOrWhiteSpace(serverAddress))
                throw new ArgumentException("Server address cannot be null or empty", parameterName);

            // Trim whitespace
            serverAddress = serverAddress.Trim();

            // Validate server address format
            if (!IsValidServerAddress(serverAddress))
            {
                LogError($"Invalid server address detected: '{serverAddress}' - Contains malicious characters or invalid format");
                throw new ArgumentException($"Server address '{serverAddress}' contains invalid characters or format", parameterName);
            }

            // Additional length validation
            if (serverAddress.Length > 253) // DNS name maximum length
            {
                LogError($"Server address too long: '{serverAddress}' - Exceeds maximum DNS name length");
                throw new ArgumentException($"Server address '{serverAddress}' exceeds maximum length of 253 characters", parameterName);
            }

            LogDebugFormat("Server address validated successfully: '{0}'", serverAddress);
            return serverAddress;
        }

        /// <summary>
        /// Validates server address format to prevent UNC path injection
        /// </summary>
        private static bool IsValidServerAddress(string serverAddress)
        {
            // Reject path traversal and injection patterns
            var rejectionPatterns = new[]
            {
                @"[<>""'&;]",           // HTML/XML injection
                @"\.\.[\\\/]",          // Path traversal
                @"\\\\.*\\.*\\",        // UNC path injection
                @"[|`$(){}[\]]",        // Command injection
                @"\x00-\x1F",           // Control characters
                @"^[.\-]",              // Starting with dot or dash
                @"[.\-]$",              // Ending with dot or dash
                @"\.\.",                // Double dots
                @"\\\\",                // Double backslashes
                @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$" // Windows reserved names
            };

            foreach (var pattern in rejectionPatterns)
            {
                if (Regex.IsMatch(serverAddress, pattern, RegexOptions.IgnoreCase))
                    return false;
            }

            // Only allow valid DNS names or IP addresses
            var validPatterns = new[]
            {
                @"^[a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?(\.[a-zA-Z0-9]([a-zA-Z0-9\-]{0,61}[a-zA-Z0-9])?)*$", // DNS name
                @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$",             // IPv4 address
                @"^[a-zA-Z0-9][a-zA-Z0-9\-]{0,14}[a-zA-Z0-9]?$"                                                        // NetBIOS name
            };

            return validPatterns.Any(pattern => Regex.IsMatch(serverAddress, pattern, RegexOptions.IgnoreCase));
        }

        #endregion

        #region " Registry path validation "

        /// <summary>
        /// Validates a registry path to prevent registry access outside allowed areas
        /// </summary>
        /// <param name="registryPath">Registry path to validate</param>
        /// <param name="parameterName">Parameter name for error messages</param>
        /// <returns>Validated registry path</returns>
        /// <exception cref="ArgumentException">Thrown when registry path fails validation</exception>
        public static string ValidateRegistryPath(string registryPath, string parameterName = "registryPath")
        {
            if (string.IsNullOrWhiteSpace(registryPath))
                throw new ArgumentException("Registry path cannot be null or empty", parameterName);

            // Trim whitespace and normalize
            registryPath = registryPath.Trim().Replace('/', '\\');

            // Check if path is in allowed list
            if (!AllowedRegistryPaths.Any(allowedPath => registryPath.Equals(allowedPath, StringComparison.OrdinalIgnoreCase) ||
                                                        registryPath.StartsWith(allowedPath + @"\", StringComparison.OrdinalIgnoreCase)))
            {
                // Reached when no allowed entry equals the path or prefixes it at a backslash
                // boundary. Appending "\" before StartsWith keeps
                // "SYSTEM\CurrentControlSet\ServicesX" from matching the "Services" entry. The
                // comparison ignores case.
                LogError($"Registry path not whitelisted: '{registryPath}' - Access denied for security reasons");
                throw new ArgumentException($"Registry path '{registryPath}' is not allowed for security reasons", parameterName);
            }

            // Additional validation for malicious patterns
            if (!IsValidRegistryPath(registryPath))
            {
                // The allow-list check runs first, so a path outside the list is always reported
                // as not whitelisted, even if it also holds bad characters.
                LogError($"Invalid registry path detected: '{registryPath}' - Contains malicious characters");
                throw new ArgumentException($"Registry path '{registryPath}' contains invalid characters", parameterName);
            }

            LogDebugFormat("Registry path validated successfully: '{0}'", registryPath);
            return registryPath;
        }

        /// <summary>
        /// Validates registry path format for security
        /// </summary>
        private static bool IsValidRegistryPath(string registryPath)
        {
            // Reject path traversal and injection patterns
            var rejectionPatterns = new[]
            {
                @"[<>""'&;|`$(){}[\]]", // Command injection
                @"\.\.\\",              // Path traversal
                @"\x00-\x1F",           // Control characters
                @"\\\\",                // Double backslashes
                @"^\\",                 // Starting with backslash
                @"\\$"                  // Ending with backslash
            };

            foreach (var pattern in rejectionPatterns)
            {
                if (Regex.IsMatch(registryPath, pattern, RegexOptions.IgnoreCase))
                    return false;
            }

            // Must be a valid registry path format
            var validPattern = @"^[A-Za-z0-9\\_\s]+$";
            // Only letters, digits, backslash, underscore and whitespace are allowed. Whitespace
            // is needed for allowed entries such as "Auto Update" and "Session Manager". Dots and
            // hyphens in a subkey name make the path fail.
            return Regex.IsMatch(registryPath, validPattern);
        }

        #endregion

        #region " UNC path construction "

        /// <summary>
        /// Safely constructs a UNC path from server address and local path
        /// </summary>
        /// <param name="serverAddress">Server address</param>
        /// <param name="localPath">Local path (e.g., "C:\Program Files\..." or "W3SVC/1")</param>
        /// <param name="parameterName">Parameter name for error messages</param>
        /// <returns>Safe UNC path</returns>
        /// <exception cref="ArgumentException">Thrown when input validation fails</exception>
        public static string ConstructSecureUncPath(string serverAddress, string localPath, string parameterName = "localPath")
        {
            if (string.IsNullOrWhiteSpace(localPath))
                throw new ArgumentException("Local path cannot be null or empty", parameterName);

            // Validate server address first
            serverAddress = ValidateServerAddress(serverAddress);

            // Validate local path
            localPath = localPath.Trim();
            // The server address is checked before the local path, so a call with both inputs bad
            // reports the server error, under the parameter name "serverAddress".
            if (!IsValidLocalPath(localPath))
            {
                LogError($"Invalid local path detected: '{localPath}' - Contains malicious characters or invalid format");
                throw new ArgumentException($"Local path '{localPath}' contains invalid characters or format", parameterName);
            }

            // Construct UNC path safely
            string uncPath;
            // Only a drive-letter path of at least three characters, such as "C:\...", becomes an
            // administrative share. A bare "C:" is two characters long, so it takes the plain
            // branch and is appended unchanged.
            if (System.IO.Path.IsPathRooted(localPath) && localPath.Length >= 3 && localPath[1] == ':')
            {
                // Convert drive letter to administrative share
                var driveLetter = localPath[0];
                // Substring(3) assumes the third character is the separator. IsValidLocalPath has
                // already required "X:\" or "X:/" for the drive form, so nothing meaningful is
                // dropped.
                var pathAfterDrive = localPath.Substring(3); // Skip "C:\"

                if (!char.IsLetter(driveLetter))
                    throw new ArgumentException($"Invalid drive letter in path: '{localPath}'", parameterName);

                // For example, server "srv01" and "C:\Program Files\App" give "\\srv01\C$\Program
                // Files\App".
                uncPath = $"\\\\{serverAddress}\\{driveLetter}$\\{pathAfterDrive}";
            }
            else
            {
                // Handle relative paths or service names
                uncPath = $"\\\\{serverAddress}\\{localPath}";
            }

            // Final validation of constructed UNC path
            if (!IsValidUncPath(uncPath))
            {
                LogError($"Constructed UNC path is invalid: '{uncPath}' - Security validation failed");
                throw new ArgumentException($"Constructed UNC path '{uncPath}' failed security validation", parameterName);
            }

            LogDebugFormat("Secure UNC path constructed successfully: '{0}'", uncPath);
            return uncPath;
        }

        /// <summary>
        /// Validates local path format for UNC construction
        /// </summary>
        private static bool IsValidLocalPath(string localPath)
        {
            // Reject dangerous patterns
            var rejectionPatterns = new[]
            {
                @"[<>""'&;|`]",     // Command injection characters
                @"\.\.[\\\/]",      // Path traversal
                @"\x00-\x1F",       // Control characters
                @"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])(\\|$)" // Windows device names
            };

            foreach (var pattern in rejectionPatterns)
            {
                if (Regex.IsMatch(localPath, pattern, RegexOptions.IgnoreCase))
                    return false;
            }

            // Must be either a valid drive path or relative path
            var validPatterns = new[]
            {
                @"^[a-zA-Z]:[\\\/].*$",                    // Drive path
                @"^[a-zA-Z0-9._\-\s\\\/]+$"               // Relative path
            };

            // A path passes if it has a drive prefix (anything may follow) or uses only letters,
            // digits, '.', '_', '-', whitespace and slashes. The final UNC check below then
            // narrows the drive form further.
            return Regex.IsMatch(localPath, validPatterns[0]) || Regex.IsMatch(localPath, validPatterns[1]);
        }

        /// <summary>
        /// Validates constructed UNC path for final security check
        /// </summary>
        private static bool IsValidUncPath(string uncPath)
        {
            // Must start with \\
            var uncPattern = @"^\\\\[a-zA-Z0-9\.\-]+\\[a-zA-Z0-9$._\-\s\\]+$";

            // Reject dangerous patterns
            var rejectionPatterns = new[]
            {
                @"[<>""'&;|`]",       // Command injection
                @"\.\.[\\\/]",        // Path traversal
                @"\x00-\x1F",         // Control characters
                @"\\\\\\"             // Triple backslashes
            };

            foreach (var pattern in rejectionPatterns)
            {
                if (Regex.IsMatch(uncPath, pattern, RegexOptions.IgnoreCase))
                    return false;
            }

            // The server part allows only letters, digits, '.' and '-'. The rest allows '$' for
            // administrative shares but not ':' or '/'. A relative path written with forward
            // slashes is therefore rejected here, even though IsValidLocalPath accepted it.
            return Regex.IsMatch(uncPath, uncPattern);
        }

        #endregion

        #region " WMI connection string validation "

        /// <summary>
        /// Safely constructs a WMI connection string
        /// </summary>
        /// <param name="serverAddress">Server address</param>
        /// <param name="wmiNamespace">WMI namespace</param>
        /// <param name="parameterName">Parameter name for error messages</param>
        /// <returns>Safe WMI connection string</returns>
        /// <exception cref="ArgumentException">Thrown when input validation fails</exception>
        public static string ConstructSecureWmiConnectionString(string serverAddress, string wmiNamespace, string parameterName = "wmiNamespace")
        {
            // Validate server address
            serverAddress = ValidateServerAddress(serverAddress);

            // Validate WMI namespace
            if (string.IsNullOrWhiteSpace(wmiNamespace))
                throw new ArgumentException("WMI namespace cannot be null or empty", parameterName);

            // Forward slashes are turned into backslashes before the allow-list compare, so
            // "root/cimv2" is accepted as "root\cimv2". The compare ignores case, so any casing of
            // an allowed entry matches.
            wmiNamespace = wmiNamespace.Trim().Replace('/', '\\');

            // Check against allowed WMI namespaces
            if (!AllowedWmiNamespaces.Any(allowedNamespace => wmiNamespace.Equals(allowedNamespace, StringComparison.OrdinalIgnoreCase)))
            {
                LogError($"WMI namespace not whitelisted: '{wmiNamespace}' - Access denied for security reasons");
                throw new ArgumentException($"WMI namespace '{wmiNamespace}' is not allowed for security reasons", parameterName);
            }

            // Additional validation
            if (!IsValidWmiNamespace(wmiNamespace))
            {
                LogError($"Invalid WMI namespace detected: '{wmiNamespace}' - Contains malicious characters");
                throw new ArgumentException($"WMI namespace '{wmiNamespace}' contains invalid characters", parameterName);
            }

            // Construct connection string
            var connectionString = $"\\\\{serverAddress}\\{wmiNamespace}";

            // Final validation
            if (!IsValidWmiConnectionString(connectionString))
            {
                LogError($"Constructed WMI connection string is invalid: '{connectionString}' - Security validation failed");
                throw new ArgumentException($"Constructed WMI connection string '{connectionString}' failed security validation", parameterName);
            }

            LogDebugFormat("Secure WMI connection string constructed successfully: '{0}'", connectionString);
            return connectionString;
        }

        /// <summary>
        /// Validates WMI namespace format
        /// </summary>
        private static bool IsValidWmiNamespace(string wmiNamespace)
        {
            // Reject malicious patterns
            var rejectionPatterns = new[]
            {
                @"[<>""'&;|`$(){}[\]]", // Command injection
                @"\.\.\\",              // Path traversal
                @"\x00-\x1F",           // Control characters
                @"\\\\",                // Double backslashes
                @"^\\",                 // Starting with backslash
                @"\\$"                  // Ending with backslash
            };

            foreach (var pattern in rejectionPatterns)
            {
                if (Regex.IsMatch(wmiNamespace, pattern, RegexOptions.IgnoreCase))
                    return false;
            }

            // Must be valid WMI namespace format
            var validPattern = @"^[A-Za-z0-9\\_]+$";
            // Unlike the registry format, no whitespace is allowed here. Every namespace on the
            // allow-list contains only letters and one backslash.
            return Regex.IsMatch(wmiNamespace, validPattern);
        }

        /// <summary>
        /// Validates WMI connection string format
        /// </summary>
        private static bool IsValidWmiConnectionString(string wmiConnectionString)
        {
            // Reject malicious patterns
            var rejectionPatterns = new[]
            {
                @"[<>""'&;|`]",     // Command injection
                @"\.\.[\\\/]",      // Path traversal
                @"\x00-\x1F",       // Control characters
                @"\\\\\\"           // Triple backslashes
            };

            foreach (var pattern in rejectionPatterns)
            {
                if (Regex.IsMatch(wmiConnectionString, pattern, RegexOptions.IgnoreCase))
                    return false;
            }

            // Must be valid WMI connection string format
            var validPattern = @"^\\\\[a-zA-Z0-9\.\-]+\\[a-zA-Z0-9\\_]+$";
            // The whole string must be two backslashes, a host made of letters, digits, '.' and
            // '-', one backslash, then a namespace of letters, digits, '_' and backslashes.
            return Regex.IsMatch(wmiConnectionString, validPattern);
        }

        #endregion

        #region " Certificate store safety helpers "

        /// <summary>
        /// Safely opens a certificate store with timeout and comprehensive error handling
        /// Prevents hanging on CurrentUser stores that don't exist in background server contexts
        /// </summary>
        /// <param name="storeName">Certificate store name</param>
        /// <param name="storeLocation">Certificate store location</param>
        /// <param name="timeoutMs">Timeout in milliseconds (default: 5 seconds)</param>
        /// <returns>Opened certificate store or null if failed</returns>
        public static System.Security.Cryptography.X509Certificates.X509Store OpenCertificateStoreSafely(
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs = 5000)
        {
            System.Security.Cryptography.X509Certificates.X509Store store = null;

            try
            {
                // Logged before the store is created, so a failing constructor still leaves a
                // record of the attempt when debug mode is on.
                LogDebugIfEnabled($"Opening certificate store '{storeName}' at {storeLocation} (timeout: {timeoutMs}ms)");

                store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, storeLocation);
                // On every failure path, the internal helper disposes the store and returns null.
                // A non-null result is always an open store, and the caller owns it and must
                // dispose it.
                return OpenCertificateStoreInternal(store, storeName.ToString(), storeLocation, timeoutMs);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeName}' at {storeLocation}: {ex.Message}");
                // Reached when the X509Store constructor or logging throws. store may still be
                // null here, and SafeDisposeStore accepts null.
                SafeDisposeStore(store);
                return null;
            }
        }

        /// <summary>
        /// Safely opens a certificate store with custom store name string and timeout
        /// </summary>
        /// <param name="storeNameString">Custom certificate store name string</param>
        /// <param name="storeLocation">Certificate store location</param>
        /// <param name="timeoutMs">Timeout in milliseconds (default: 5 seconds)</param>
        /// <returns>Opened certificate store or null if failed</returns>
        public static System.Security.Cryptography.X509Certificates.X509Store OpenCertificateStoreSafely(
            string storeNameString,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs = 5000)
        {
            System.Security.Cryptography.X509Certificates.X509Store store = null;

            try
            {
                LogDebugIfEnabled($"Opening certificate store '{storeNameString}' at {storeLocation} (timeout: {timeoutMs}ms)");

                store = new System.Security.Cryptography.X509Certificates.X509Store(storeNameString, storeLocation);
                return OpenCertificateStoreInternal(store, storeNameString, storeLocation, timeoutMs);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeNameString}' at {storeLocation}: {ex.Message}");
                SafeDisposeStore(store);
                return null;
            }
        }

        /// <summary>
        /// Internal certificate store opening logic
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store OpenCertificateStoreInternal(
            System.Security.Cryptography.X509Certificates.X509Store store,
            string storeNameDisplay,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs)
        {
            try
            {
                // Always use OpenExistingOnly for security and performance
                var openFlags = System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly;

                // Note when running in an automated test environment
                if (IsAutomatedTestEnvironment())
                {
                    // Detection only changes logging; the open flags and timeout stay the same.
                    LogDebugIfEnabled("Automated test environment detected - using non-interactive certificate store access");
                }

                // Use Task with timeout to prevent hanging
                // Capture NDC context before Task.Run so the thread-pool thread inherits
                // the same activity correlation IDs as the logical caller.
                string ndcContext = Gallerel.Logging.NdcScope.Capture();
                var task = System.Threading.Tasks.Task.Run(() =>
                {
                    using (log4net.NDC.Push(ndcContext))
                    {
                        try
                        {
                            // OpenExistingOnly means a missing store fails instead of being
                            // created. The CryptographicException is logged under the caller's
                            // NDC, then rethrown so the task faults.
                            store.Open(openFlags);
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx)
                        {
                            LogDebugIfEnabled($"Certificate store '{storeNameDisplay}' at {storeLocation} not accessible: {cryptoEx.Message}");
                            throw; // Re-throw to be handled by the caller
                        }
                    }
                });

                // If the wait times out, the background Open is not cancelled. The store is
                // disposed here, and the caller gets null rather than waiting longer than
                // timeoutMs.
                if (!task.Wait(timeoutMs))
                {
                    LogWarn($"Timeout opening certificate store '{storeNameDisplay}' at {storeLocation} after {timeoutMs}ms");
                    SafeDisposeStore(store);
                    return null;
                }

                // Check if the task faulted
                if (task.Exception != null)
                {
                    LogDebugIfEnabled($"Cannot open certificate store '{storeNameDisplay}' at {storeLocation}: {task.Exception.GetBaseException().Message}");
                    SafeDisposeStore(store);
                    return null;
                }

                LogDebugIfEnabled($"Successfully opened certificate store '{storeNameDisplay}' at {storeLocation}");
                return store;
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeNameDisplay}' at {storeLocation}: {ex.Message}");
                SafeDisposeStore(store);
                return null;
            }
        }



        /// <summary>
        /// Controlled debug logging that respects global debug mode
        /// </summary>
        private static void LogDebugIfEnabled(string message, Exception ex = null)
        {
            // This is the same check as LogDebugFormat, but it takes an exception so that stack
            // traces reach the log.
            if (DebugFlag.DebugMode)
            {
                if (ex == null)
                    _log.Debug(message);
                else
                    _log.Debug(message, ex);
            }
        }

        /// <summary>
        /// Safely opens a certificate store on a local or remote server
        /// Handles both local server names and actual remote connections
        /// </summary>
        /// <param name="serverAddress">Server address</param>
        /// <param name="storeNameString">Certificate store name</param>
        /// <param name="storeLocation">Certificate store location</param>
        /// <param name="timeoutMs">Timeout in milliseconds</param>
        /// <returns>Opened certificate store or null if failed</returns>
        public static System.Security.Cryptography.X509Certificates.X509Store OpenRemoteCertificateStoreSafely(
            string serverAddress,
            string storeNameString,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs = 5000)
        {
            try
            {
                var validatedAddress = string.Equals(serverAddress?.Trim(), "::1", StringComparison.Ordinal) ? "::1" : ValidateServerAddress(serverAddress);

                // For local server, use safe local access
                if (validatedAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals("::1", StringComparison.OrdinalIgnoreCase))
                {
                    // Local names skip UNC access and open the store by name at the requested
                    // location, with the timeout.
                    return OpenCertificateStoreSafely(storeNameString, storeLocation, timeoutMs);
                }

                // For remote server, open as UNC path
                return TryOpenRemoteCustomStore(validatedAddress, storeNameString, storeLocation, timeoutMs);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open custom certificate store '{storeNameString}' at {storeLocation} for {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Safely opens a certificate store on a local or remote server
        /// Attempts to access both local and remote certificate stores
        /// </summary>
        /// <param name="serverAddress">Server address</param>
        /// <param name="storeName">Certificate store name</param>
        /// <param name="timeoutMs">Timeout in milliseconds</param>
        /// <returns>Opened certificate store or null if failed</returns>
        public static System.Security.Cryptography.X509Certificates.X509Store OpenRemoteCertificateStoreSafely(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs = 5000)
        {
            try
            {
                var validatedAddress = string.Equals(serverAddress?.Trim(), "::1", StringComparison.Ordinal) ? "::1" : ValidateServerAddress(serverAddress);

                // For local server, use safe local access
                if (validatedAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals("::1", StringComparison.OrdinalIgnoreCase))
                {
                    // The local path takes no timeout; the open runs synchronously on the caller's
                    // thread.
                    return OpenLocalCertificateStoreSafely(storeName);
                }

                // For remote server, open as UNC path
                return OpenRemoteCertificateStoreWithFallback(validatedAddress, storeName, timeoutMs);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open certificate store '{storeName}' for {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Safely opens a remote certificate store in CurrentUser location with timeout protection.
        /// For UI monitoring to check personal certificate store (duplicate prevention, expiration).
        /// </summary>
        /// <param name="serverAddress">Server address</param>
        /// <param name="storeName">Certificate store name (opened in CurrentUser)</param>
        /// <param name="timeoutMs">Timeout in milliseconds</param>
        /// <returns>Opened certificate store or null if failed</returns>
        public static System.Security.Cryptography.X509Certificates.X509Store OpenRemoteCurrentUserCertificateStoreSafely(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs = 5000)
        {
            try
            {
                var validatedAddress = string.Equals(serverAddress?.Trim(), "::1", StringComparison.Ordinal) ? "::1" : ValidateServerAddress(serverAddress);

                // For local server, use safe local CurrentUser access
                if (validatedAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
                    validatedAddress.Equals("::1", StringComparison.OrdinalIgnoreCase))
                {
                    // The local CurrentUser store is the one for the account the agent runs under.
                    return OpenLocalCurrentUserCertificateStoreSafely(storeName);
                }

                // For remote server, try UNC path with CurrentUser location
                return OpenRemoteCurrentUserCertificateStoreWithFallback(validatedAddress, storeName, timeoutMs);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open CurrentUser certificate store '{storeName}' for {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Safely opens local certificate store
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store OpenLocalCertificateStoreSafely(
            System.Security.Cryptography.X509Certificates.StoreName storeName)
        {
            try
            {
                // AddressBook is opened from CurrentUser; every other store name is opened from
                // LocalMachine.
                var storeLocation = storeName == System.Security.Cryptography.X509Certificates.StoreName.AddressBook
                    ? System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser
                    : System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine;

                LogDebugIfEnabled($"Opening local certificate store '{storeName}' at {storeLocation}");

                var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, storeLocation);
                // OpenExistingOnly makes a missing store throw, which is caught below and turned
                // into null.
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                return store;
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Cannot open local certificate store '{storeName}': {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Attempts to open remote certificate store
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store OpenRemoteCertificateStoreWithFallback(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs)
        {
            // Try direct UNC path access (works for LocalMachine stores)
            if (storeName != System.Security.Cryptography.X509Certificates.StoreName.AddressBook)
            {
                // AddressBook never gets a remote attempt, so for that store this method always
                // returns null.
                var directAccess = TryOpenRemoteLocalMachineStore(serverAddress, storeName, timeoutMs);
                if (directAccess != null)
                {
                    return directAccess;
                }
            }

            // AddressBook (CurrentUser) stores cannot be accessed remotely via UNC path
            LogDebugIfEnabled($"Remote certificate store '{storeName}' on {serverAddress} could not be accessed - may be due to network connectivity, permissions, or CurrentUser store limitation");
            // Null is the only failure result; the reason is in the earlier log entries.
            return null;
        }

        /// <summary>
        /// Attempts to open remote CurrentUser certificate store with timeout protection
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store OpenRemoteCurrentUserCertificateStoreWithFallback(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs)
        {
            // Try UNC path with CurrentUser location (for UI monitoring personal certificates)
            var directAccess = TryOpenRemoteCurrentUserStore(serverAddress, storeName, timeoutMs);
            if (directAccess != null)
            {
                return directAccess;
            }

            LogDebugIfEnabled($"Remote CurrentUser certificate store '{storeName}' on {serverAddress} could not be accessed - may be due to network connectivity or permissions");
            return null;
        }





        /// <summary>
        /// Safely opens local CurrentUser certificate store
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store OpenLocalCurrentUserCertificateStoreSafely(
            System.Security.Cryptography.X509Certificates.StoreName storeName)
        {
            try
            {
                LogDebugIfEnabled($"Opening local CurrentUser certificate store '{storeName}'");

                var store = new System.Security.Cryptography.X509Certificates.X509Store(storeName, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                // There is no timeout on this open, unlike the remote paths.
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
                return store;
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Cannot open local CurrentUser certificate store '{storeName}': {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Attempts to open remote LocalMachine certificate store via UNC path
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store TryOpenRemoteLocalMachineStore(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs)
        {
            try
            {
                // Use simple UNC path format for certificate store access
                // Format: \\server\Root or \\server\CA (not \\server\Root$)
                // Special case: CertificateAuthority enum maps to "CA" store, not "CertificateAuthority"
                var storeNameForPath = storeName == System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority
                    ? "CA"
                    : storeName.ToString();
                // For example, server "srv01" with CertificateAuthority gives "\\srv01\CA", and
                // with Root gives "\\srv01\Root".
                var remotePath = $@"\\{serverAddress}\{storeNameForPath}";
                LogDebugIfEnabled($"Attempting to open remote certificate store at {remotePath}");

                var store = TryCreateRemoteCertificateStore(remotePath);
                if (store == null)
                {
                    return null;
                }

                // TryOpenRemoteStoreWithTimeout does not dispose on failure, so the store is
                // disposed here.
                if (!TryOpenRemoteStoreWithTimeout(store, remotePath, timeoutMs))
                {
                    SafeDisposeStore(store);
                    return null;
                }

                LogDebugIfEnabled($"Successfully opened remote certificate store {remotePath}");
                return store;
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open remote LocalMachine certificate store {storeName} on {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }



        /// <summary>
        /// Attempts to open remote CurrentUser certificate store via UNC path
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store TryOpenRemoteCurrentUserStore(
            string serverAddress,
            System.Security.Cryptography.X509Certificates.StoreName storeName,
            int timeoutMs)
        {
            try
            {
                var storeNameForPath = storeName == System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority
                    ? "CA"
                    : storeName.ToString();
                var remotePath = $@"\\{serverAddress}\{storeNameForPath}";
                LogDebugIfEnabled($"Attempting to open remote CurrentUser certificate store at {remotePath}");
                // This is logged at Info regardless of the debug mode, so remote CurrentUser
                // attempts always appear in the log.
                _log.InfoFormat("Opening remote CurrentUser store: Server='{0}', Store='{1}', Path='{2}'", serverAddress, storeName, remotePath);

                var store = TryCreateRemoteCurrentUserCertificateStore(remotePath);
                if (store == null)
                {
                    _log.WarnFormat("Failed to create remote CurrentUser certificate store object for {0}", remotePath);
                    return null;
                }

                if (!TryOpenRemoteStoreWithTimeout(store, remotePath, timeoutMs))
                {
                    _log.WarnFormat("Failed to open remote CurrentUser certificate store {0} within {1}ms timeout", remotePath, timeoutMs);
                    SafeDisposeStore(store);
                    return null;
                }

                LogDebugIfEnabled($"Successfully opened remote CurrentUser certificate store {remotePath}");
                // Reading Certificates.Count builds a collection from the open store. This happens
                // after a successful open and before the store is returned.
                _log.InfoFormat("Successfully opened remote CurrentUser store {0}, certificate count: {1}", remotePath, store.Certificates.Count);
                return store;
            }
            catch (Exception ex)
            {
                // Logged at Error unconditionally, and again at Debug when debug mode is on.
                _log.Error($"Exception opening remote CurrentUser certificate store {storeName} on {serverAddress}: {ex.Message}", ex);
                LogDebugIfEnabled($"Failed to open remote CurrentUser certificate store {storeName} on {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Safely attempts to create a remote certificate store
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store TryCreateRemoteCertificateStore(string remotePath)
        {
            try
            {
                return new System.Security.Cryptography.X509Certificates.X509Store(remotePath, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Cannot create remote certificate store {remotePath}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Safely attempts to create a remote CurrentUser certificate store
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store TryCreateRemoteCurrentUserCertificateStore(string remotePath)
        {
            try
            {
                // The UNC path is passed as the store name, together with the CurrentUser
                // location.
                return new System.Security.Cryptography.X509Certificates.X509Store(remotePath, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Cannot create remote CurrentUser certificate store {remotePath}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Attempts to open remote custom certificate store using UNC path (specific to Gallerel store)
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Store TryOpenRemoteCustomStore(
            string serverAddress,
            string storeNameString,
            System.Security.Cryptography.X509Certificates.StoreLocation storeLocation,
            int timeoutMs)
        {
            try
            {
                // Construct UNC path for remote certificate store
                var remotePath = $@"\\{serverAddress}\{storeNameString}";
                LogDebugIfEnabled($"Attempting to open remote custom certificate store at {remotePath} ({storeLocation})");

                // Create X509Store with UNC path - this allows accessing remote certificate stores
                System.Security.Cryptography.X509Certificates.X509Store store = null;
                try
                {
                    // This is the only place where the caller's storeLocation is used for a remote
                    // UNC store. The other remote helpers fix the location to LocalMachine or
                    // CurrentUser.
                    store = new System.Security.Cryptography.X509Certificates.X509Store(remotePath, storeLocation);
                }
                catch (Exception ex)
                {
                    LogDebugIfEnabled($"Cannot create remote custom certificate store {remotePath}: {ex.Message}", ex);
                    return null;
                }

                if (!TryOpenRemoteStoreWithTimeout(store, remotePath, timeoutMs))
                {
                    // A store that failed to open or timed out is disposed before null is
                    // returned, so callers only ever receive open stores.
                    SafeDisposeStore(store);
                    return null;
                }

                LogDebugIfEnabled($"Successfully opened remote custom certificate store {remotePath}");
                return store;
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Failed to open remote custom certificate store {storeNameString} on {serverAddress}: {ex.Message}", ex);
                return null;
            }
        }



        /// <summary>
        /// Safely opens a remote certificate store with timeout protection
        /// </summary>
        private static bool TryOpenRemoteStoreWithTimeout(
            System.Security.Cryptography.X509Certificates.X509Store store,
            string remotePath,
            int timeoutMs)
        {
            try
            {
                var openFlags = System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly;

                // Capture NDC context before Task.Run so the thread-pool thread inherits
                // the same activity correlation IDs as the logical caller.
                string ndcContext = Gallerel.Logging.NdcScope.Capture();
                var task = System.Threading.Tasks.Task.Run(() =>
                {
                    using (log4net.NDC.Push(ndcContext))
                    {
                        try
                        {
                            // OpenExistingOnly means a store missing on the remote machine fails
                            // instead of being created.
                            store.Open(openFlags);
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx)
                        {
                            // This specific exception indicates the store doesn't exist or permissions are insufficient
                            var friendlyMessage2 = $"Remote certificate store {remotePath} is not accessible: {cryptoEx.Message}";
                            // The IIS hint is added only when the path contains "WebHosting",
                            // ignoring case.
                            if (remotePath.IndexOf("WebHosting", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                friendlyMessage2 += " - This is typically caused by IIS not being installed on the remote server. Solution: Remove IIS/WebHosting certificate monitoring from this server's group configuration.";
                            }
                            _log.Error(friendlyMessage2, cryptoEx);
                            throw;
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Unexpected error opening remote certificate store {remotePath}: {ex.Message}", ex);
                            throw;
                        }
                    }
                });

                // A timeout returns false, and the store is disposed again once the background
                // open ends. Each caller disposes it on a false result.
                if (!task.Wait(timeoutMs))
                {
                    task.ContinueWith(t => SafeDisposeStore(store));
                    _log.Error($"Timeout opening remote certificate store {remotePath} after {timeoutMs}ms - This may indicate network issues or the server is unreachable. Verify network connectivity and firewall settings.");
                    return false;
                }

                // Check if the task faulted
                if (task.Exception != null)
                {
                    var baseException = task.Exception.GetBaseException();
                    var friendlyMessage = $"Could not open remote certificate store {remotePath}: {baseException.Message}";
                    if (remotePath.IndexOf("WebHosting", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        friendlyMessage += " - WebHosting store requires IIS to be installed. Solution: Remove WebHosting certificate monitoring from this server's group configuration.";
                    }
                    // The base exception is logged rather than the AggregateException, so the log
                    // shows the root cause.
                    _log.Error(friendlyMessage, baseException);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Failures here are logged only in debug mode, and the method still returns false.
                LogDebugIfEnabled($"Task execution failed for remote certificate store {remotePath}: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// Detects if running in an automated test environment
        /// </summary>
        public static bool IsAutomatedTestEnvironment()
        {
            // Check common test environment indicators first
            var testEnvVars = new[] { "XUNIT_RUNNER", "VSTEST_HOST_DEBUG", "DOTNET_TEST", "NUNIT_FRAMEWORK", "MSTEST_RUNNER" };
            // Any one of these variables being non-empty is enough. The first one set, in array
            // order, is the one named in the log.
            if (testEnvVars.Any(envVar => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(envVar))))
            {
                // The environment is read a second time to name the variable that matched.
                LogDebugIfEnabled("Test environment detected via " + testEnvVars.First(envVar => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(envVar))));
                return true;
            }

            // Check process name
            var processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLowerInvariant();
            // Matching is by substring on the lower-cased process name, so any process whose name
            // contains "dotnet" or "test" counts as a test run.
            var testProcessNames = new[] { "test", "xunit", "nunit", "mstest", "dotnet" };
            if (testProcessNames.Any(name => processName.Contains(name)))
            {
                LogDebugIfEnabled("Test environment detected via process name: " + processName);
                return true;
            }

            // Check application domain name
            var domainName = AppDomain.CurrentDomain.FriendlyName.ToLowerInvariant();
            // The app domain name is checked last, and only for "test" or "xunit".
            if (domainName.Contains("test") || domainName.Contains("xunit"))
            {
                LogDebugIfEnabled("Test environment detected via domain name: " + domainName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validates timeout value to ensure it's within reasonable bounds
        /// </summary>
        /// <param name="calculatedTimeout">Calculated timeout value</param>
        /// <param name="minimumTimeout">Minimum acceptable timeout</param>
        /// <param name="maximumTimeout">Maximum acceptable timeout</param>
        /// <returns>Validated timeout value</returns>
        public static int ValidateTimeout(int calculatedTimeout, int minimumTimeout = 100, int maximumTimeout = 30000)
        {
            // Values of zero or below go to the minimum before the maximum check. For example,
            // with the defaults, -5 or 0 gives 100, 45000 gives 30000, 50 gives 100, and 5000
            // stays 5000.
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

            // This check is reached only for positive values that do not exceed the maximum.
            if (calculatedTimeout < minimumTimeout)
            {
                LogWarn($"Calculated timeout was {calculatedTimeout}ms, using minimum {minimumTimeout}ms");
                return minimumTimeout;
            }

            return calculatedTimeout;
        }

        /// <summary>
        /// Safely disposes a certificate store with proper exception handling
        /// </summary>
        public static void SafeDisposeStore(System.Security.Cryptography.X509Certificates.X509Store store)
        {
            try
            {
                // A null store is ignored, and an exception from Dispose is logged only in debug
                // mode, never rethrown. Callers can pass this any store on any failure path.
                store?.Dispose();
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Exception disposing certificate store: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Safely disposes a certificate chain with proper exception handling
        /// </summary>
        public static void SafeDisposeChain(System.Security.Cryptography.X509Certificates.X509Chain chain)
        {
            try
            {
                // A null chain is ignored, and dispose errors are swallowed, just as for stores.
                chain?.Dispose();
            }
            catch (Exception ex)
            {
                LogDebugIfEnabled($"Exception disposing certificate chain: {ex.Message}", ex);
            }
        }

        #endregion
    }
}
