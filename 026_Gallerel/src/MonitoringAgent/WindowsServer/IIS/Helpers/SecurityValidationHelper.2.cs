using System;
using System.Linq;
using System.Net;

namespace Gallerel.MonitoringAgent.WindowsServer.IIS.Helpers
{
    /// <summary>
    /// Provides comprehensive security validation for server names, addresses, and WMI connections.
    /// Prevents command injection, path traversal, and other security attacks.
    /// </summary>
    public static class SecurityValidationHelper
    {
        /// <summary>
        /// Validates a server address for security compliance.
        /// SECURITY: Comprehensive validation to prevent command injection, path traversal, and other attacks.
        /// </summary>
        /// <param name="serverAddress">Server address to validate</param>
        /// <param name="parameterName">Parameter name for error reporting</param>
        /// <returns>Validated server address</returns>
        /// <exception cref="ArgumentException">Thrown when server address is dangerous or invalid</exception>
        public static string ValidateServerAddress(string serverAddress, string parameterName = "serverAddress")
        {
            // Null, empty or whitespace input is rejected before it is trimmed.
            if (string.IsNullOrWhiteSpace(serverAddress))
            {
                throw new ArgumentException("Server address cannot be null or empty", parameterName);
            }

            // Trim whitespace
            serverAddress = serverAddress.Trim();

            // SECURITY: Check for and block dangerous patterns
            if (!IsValidServerAddress(serverAddress))
            {
                // IsValidServerAddress throws on its own for blocked patterns. It returns false
                // only when the text is neither an IP address nor a valid hostname.
                throw new ArgumentException($"Server address '{serverAddress}' contains invalid characters or format", parameterName);
            }

            // SECURITY: Enforce maximum length as per RFC for hostnames (253 characters)
            if (serverAddress.Length > 253)
            {
                // This only affects IP strings longer than 253 characters, because IsValidHostname
                // already refuses longer hostnames.
                throw new ArgumentException($"Server address '{serverAddress}' exceeds maximum length of 253 characters", parameterName);
            }

            return serverAddress;
        }

        /// <summary>
        /// Constructs a secure WMI connection string with validated parameters.
        /// SECURITY: Prevents command injection by validating server name and using parameterized construction.
        /// </summary>
        /// <param name="serverAddress">Validated server address</param>
        /// <param name="wmiNamespace">WMI namespace (e.g., root\CimV2)</param>
        /// <param name="parameterName">Parameter name for error reporting</param>
        /// <returns>Secure WMI connection string</returns>
        public static string ConstructSecureWmiConnectionString(string serverAddress, string wmiNamespace, string parameterName = "serverAddress")
        {
            // First, validate the server address
            string validatedServerAddress = ValidateServerAddress(serverAddress, parameterName);

            // Then, validate the WMI namespace
            string validatedNamespace = ValidateWmiNamespace(wmiNamespace);

            // Construct the connection string with validated inputs
            return $"\\\\{validatedServerAddress}\\{validatedNamespace}";
        }

        /// <summary>
        /// Validates WMI namespace to prevent injection attacks.
        /// </summary>
        /// <param name="wmiNamespace">WMI namespace to validate</param>
        /// <returns>Validated WMI namespace</returns>
        /// <exception cref="ArgumentException">Thrown when namespace is invalid</exception>
        public static string ValidateWmiNamespace(string wmiNamespace)
        {
            if (string.IsNullOrWhiteSpace(wmiNamespace))
            {
                throw new ArgumentException("WMI namespace cannot be null or empty");
            }

            // Define allowed WMI namespaces
            var allowedNamespaces = new[]
            {
                @"root\CimV2",
                @"root\cimv2",
                @"root\Microsoft\Windows\TaskScheduler",
                @"root\RSOP\Computer",
                @"root\WMI",
                @"root\StandardCimV2",
                @"root\WebAdministration"
            };

            // The namespace is trimmed before the allow-list check, so " root\\WMI " is accepted
            // and returned as "root\\WMI".
            string sanitizedNamespace = wmiNamespace.Trim();

            // Check against allowed namespaces (case-insensitive)
            if (!allowedNamespaces.Contains(sanitizedNamespace, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"WMI namespace '{sanitizedNamespace}' is not in the allowed list for security reasons");
            }

            // Additional validation for namespace format
            if (sanitizedNamespace.Contains("..") ||
                sanitizedNamespace.Contains("//") ||
                sanitizedNamespace.Contains(";") ||
                sanitizedNamespace.Contains("&") ||
                sanitizedNamespace.Contains("|") ||
                sanitizedNamespace.Contains("`"))
            {
                throw new ArgumentException($"WMI namespace '{sanitizedNamespace}' contains invalid characters");
            }

            return sanitizedNamespace;
        }

        /// <summary>
        /// Comprehensive validation for server addresses to prevent security attacks.
        /// </summary>
        /// <param name="serverAddress">Server address to validate</param>
        /// <returns>True if server address is valid and safe</returns>
        private static bool IsValidServerAddress(string serverAddress)
        {
            // SECURITY: Block dangerous patterns that could be used for attacks
            string[] dangerousPatterns = new[]
            {
                // Command injection characters
                @"[<>""'`&|;${}()]",

                // Path traversal patterns
                @"\.\.[\\/]",

                // Control characters
                @"[\r\n\t]",

                // Script injection attempts
                @"javascript:",
                @"vbscript:",
                @"data:",
                @"file:",

                // UNC path manipulation for network access
                @"\\\\[\\/]",

                // Empty or whitespace-only names
                @"^\s*$",

                // Non-printable characters
                @"[^\x20-\x7E]"
            };

            // Check if the server address matches any dangerous patterns
            if (dangerousPatterns.Any(pattern =>
                System.Text.RegularExpressions.Regex.IsMatch(serverAddress, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
            {
                // The "data:" and "file:" patterns need a colon, so plain hosts such as
                // "database01" are still allowed. Any IPv6 text with a colon that also contains
                // "data:" would be refused.
                throw new ArgumentException($"Invalid server address detected: '{serverAddress}'. The address contains suspicious patterns that may indicate a security attack attempt.");
            }

            // Validate as either IP address or valid hostname/FQDN
            return IsValidIPAddress(serverAddress) || IsValidHostname(serverAddress);
        }

        /// <summary>
        /// Validates if the input string is a valid IP address (IPv4 or IPv6).
        /// </summary>
        /// <param name="input">Input string to validate</param>
        /// <returns>True if valid IP address, false otherwise</returns>
        private static bool IsValidIPAddress(string input)
        {
            // TryParse also accepts short forms such as "10.1", which it reads as 10.0.0.1.
            return IPAddress.TryParse(input, out _);
        }

        /// <summary>
        /// Validates if the input string is a valid hostname or FQDN.
        /// </summary>
        /// <param name="hostname">Hostname to validate</param>
        /// <returns>True if valid hostname/FQDN, false otherwise</returns>
        private static bool IsValidHostname(string hostname)
        {
            // Follows DNS limits: 253 characters in total and 1 to 63 characters per label.
            // Underscores are refused.
            if (hostname.Length > 253 || hostname.Length == 0)
                return false;

            // Check for dangerous starting/ending patterns
            if (hostname.StartsWith("-") || hostname.EndsWith("-") ||
                hostname.StartsWith(".") || hostname.EndsWith("."))
                return false;

            // Split by dots and validate each label
            string[] labels = hostname.Split('.');
            // An empty label, as in "a..b", fails the length check. Leading or trailing dots have
            // already been refused above.
            foreach (string label in labels)
            {
                if (label.Length > 63 || label.Length == 0)
                    return false;

                // Check for valid characters (letters, digits, hyphens only)
                if (!System.Text.RegularExpressions.Regex.IsMatch(label, @"^[a-zA-Z0-9-]+$"))
                    return false;

                // Cannot start or end with hyphen
                if (label.StartsWith("-") || label.EndsWith("-"))
                    return false;
            }

            return true;
        }
    }
}
