/*
 * Validates host names and WMI namespaces before they are placed into WMI connection paths.
 * ConstructSecureWmiConnectionString is the entry point the service helpers use: it runs
 * ValidateServerAddress, which trims the address, rejects suspicious patterns and accepts only
 * text that parses as an IP address or passes the label-by-label hostname rules, and then
 * ValidateWmiNamespace, which accepts only a fixed set of namespaces. Every rejection is an
 * ArgumentException, so callers can catch a single type. The class holds no state.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.WindowsServer.IIS.Helpers
{
    /// <summary>
    /// Provides security validation methods for preventing injection attacks and ensuring safe input handling.
    /// </summary>
    public static class SecurityValidationHelper
    {
        /// <summary>
        /// Validates a server address (hostname or IP) to prevent injection attacks.
        /// </summary>
        /// <param name="serverAddress">The server address to validate</param>
        /// <param name="parameterName">Name of the parameter for exception details</param>
        /// <returns>The validated and cleaned address</returns>
        /// <exception cref="ArgumentException">Thrown when address is dangerous or invalid</exception>
        public static string ValidateServerAddress(string serverAddress, string parameterName = "serverAddress")
        {
            // Null, empty and blank addresses are rejected before trimming, so the trimmed value
            // passed on is never empty.
            if (string.IsNullOrWhiteSpace(serverAddress))
            {
                throw new ArgumentException("Server address cannot be null or empty", parameterName);
            }

            // Remove any whitespace
            serverAddress = serverAddress.Trim();

            // Check for injection attack patterns
            if (!IsValidServerAddress(serverAddress))
            {
                // IsValidServerAddress throws its own ArgumentException for suspicious patterns,
                // so a false return here means the text was clean but neither an IP address nor a
                // valid hostname. Example: srv_01 has no suspicious characters, but its underscore
                // fails the hostname rules and produces this message.
                throw new ArgumentException($"Server address '{serverAddress}' contains invalid characters or format", parameterName);
            }

            // Check for extremely long strings that might indicate attack attempts
            if (serverAddress.Length > 253) // DNS name max length
            {
                // This limit also covers IP address text; for names, IsValidHostname already
                // enforces the same 253.
                throw new ArgumentException($"Server address '{serverAddress}' exceeds maximum length of 253 characters", parameterName);
            }

            // Callers receive the trimmed form, and that is what goes into the connection path.
            return serverAddress;
        }

        /// <summary>
        /// Constructs a secure WMI connection string from a server address and namespace.
        /// </summary>
        /// <param name="serverAddress">The server address to validate and use</param>
        /// <param name="wmiNamespace">The WMI namespace to connect to</param>
        /// <param name="parameterName">Name of the parameter for exception details</param>
        /// <returns>A validated WMI connection string</returns>
        /// <exception cref="ArgumentException">Thrown when inputs are dangerous or invalid</exception>
        public static string ConstructSecureWmiConnectionString(string serverAddress, string wmiNamespace, string parameterName = "serverAddress")
        {
            var validatedAddress = ValidateServerAddress(serverAddress, parameterName);
            var validatedNamespace = ValidateWmiNamespace(wmiNamespace);

            // Both parts are checked and trimmed before joining, address first, so a refused
            // address throws before the namespace is looked at. Example: srv01 and root\cimv2 give
            // \\srv01\root\cimv2.
            return $@"\\{validatedAddress}\{validatedNamespace}";
        }

        /// <summary>
        /// Validates a WMI namespace to ensure it's safe to use.
        /// </summary>
        /// <param name="wmiNamespace">The namespace to validate</param>
        /// <returns>The validated namespace</returns>
        /// <exception cref="ArgumentException">Thrown when namespace is dangerous or invalid</exception>
        public static string ValidateWmiNamespace(string wmiNamespace)
        {
            if (string.IsNullOrWhiteSpace(wmiNamespace))
            {
                // Blank namespaces throw before the allow-list lookup.
                throw new ArgumentException("WMI namespace cannot be null or empty");
            }

            // Allow only safe, known WMI namespaces
            var allowedNamespaces = new[]
            {
                @"root\CimV2",
                @"root\cimv2",
                @"root\Microsoft\Windows\TaskScheduler",
                @"root\RSOP\Computer",
                @"root\WMI",
                @"root\StandardCimV2",
                "root\\WebAdministration"
            };

            var namespace_clean = wmiNamespace.Trim();

            // Matching ignores case, so root\cimv2, root\CimV2 and ROOT\CIMV2 all pass, and the
            // value returned keeps the caller's spelling.
            if (!allowedNamespaces.Contains(namespace_clean, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"WMI namespace '{namespace_clean}' is not in the allowed list for security reasons");
            }

            // Additional validation for dangerous patterns
            if (namespace_clean.Contains("..") || namespace_clean.Contains("//") ||
                namespace_clean.Contains(";") || namespace_clean.Contains("&") ||
                namespace_clean.Contains("|") || namespace_clean.Contains("`"))
            {
                throw new ArgumentException($"WMI namespace '{namespace_clean}' contains invalid characters");
            }

            // Returned trimmed, in the caller's letter case.
            return namespace_clean;
        }

        /// <summary>
        /// Comprehensive validation to prevent injection attacks in server addresses.
        /// Allows only valid IP addresses and RFC-compliant hostnames.
        /// </summary>
        /// <param name="serverAddress">The server address to validate</param>
        /// <returns>True if the address is safe and valid</returns>
        private static bool IsValidServerAddress(string serverAddress)
        {
            // Check for dangerous characters and patterns
            var dangerousPatterns = new[]
            {
                // Command injection characters
                @"[<>""'`&|;${}()]",

                // Path traversal
                @"\.\.[\\\/]",

                // Newline and control characters
                @"[\r\n\t]",

                // URL patterns that might be used for injection
                @"javascript:",
                @"vbscript:",
                @"data:",
                @"file:",

                // UNC path attempts
                @"\\\\[\\\/]",

                // Empty or whitespace-only input
                @"^\s*$",

                // Non-printable characters
                @"[^\x20-\x7E]"
            };

            // Check for dangerous patterns
            if (dangerousPatterns.Any(pattern => Regex.IsMatch(serverAddress, pattern, RegexOptions.IgnoreCase)))
            {
                // Patterns are tested case-insensitively and any match throws rather than
                // returning false. The last class admits only printable ASCII, so an address with
                // any non-ASCII character is refused here; a colon is printable and unlisted,
                // which lets IPv6 literals such as fe80::1 reach the parsing below.
                throw new ArgumentException($"Invalid server address detected: '{serverAddress}'. " +
                    "The address contains suspicious patterns that may indicate a security attack attempt.");
            }

            // Validate as IP address or hostname using .NET's built-in validation
            return IsValidIPAddress(serverAddress) || IsValidHostname(serverAddress);
        }

        /// <summary>
        /// Checks if the input is a valid IP address using .NET's built-in parsing.
        /// </summary>
        /// <param name="input">Input to validate</param>
        /// <returns>True if it's a valid IP address</returns>
        private static bool IsValidIPAddress(string input)
        {
            // Accepts anything IPAddress.TryParse parses, IPv4 or IPv6 alike.
            return IPAddress.TryParse(input, out _);
        }

        /// <summary>
        /// Validates hostname according to RFC standards.
        /// Allows only alphanumeric, dashes, and dots, with proper length limits.
        /// </summary>
        /// <param name="hostname">Hostname to validate</param>
        /// <returns>True if it's a valid hostname</returns>
        private static bool IsValidHostname(string hostname)
        {
            // RFC 1123 / RFC 1035 compliant hostname validation
            if (hostname.Length > 253 || hostname.Length == 0)
                return false;

            // Cannot start or end with dot or dash
            if (hostname.StartsWith("-") || hostname.EndsWith("-") ||
                hostname.StartsWith(".") || hostname.EndsWith("."))
                return false;

            // Split into labels and validate each
            var labels = hostname.Split('.');
            // Splitting on dots turns a double dot into an empty label, which the length check
            // refuses. Example: web-01.lab.local splits into web-01, lab and local, each 1 to 63
            // letters, digits or dashes and not starting or ending with a dash, so it passes; a
            // single label such as srv01 passes too.
            foreach (var label in labels)
            {
                // Each label: 1-63 characters, alphanumeric and dash only
                if (label.Length > 63 || label.Length == 0)
                    return false;

                // Only alphanumeric and dash allowed
                if (!Regex.IsMatch(label, @"^[a-zA-Z0-9-]+$"))
                    return false;

                // Label cannot start or end with dash
                if (label.StartsWith("-") || label.EndsWith("-"))
                    return false;
            }

            // Reached only when every label has passed all three checks.
            return true;
        }
    }
}
