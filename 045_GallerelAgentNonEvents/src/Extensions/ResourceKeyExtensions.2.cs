using Gallerel.Agent.NonEvents.Models;
using System;

namespace Gallerel.Agent.NonEvents.Extensions
{
    /// <summary>
    /// Human-readable display helpers for <see cref="ResourceKey"/>.
    /// </summary>
    public static class ResourceKeyExtensions
    {
        /// <summary>
        /// Single-quoted display form used in logs and error messages.
        /// Either <c>'Application'</c> when the resource name is blank or
        /// equals the application, or <c>'Application/Name'</c> otherwise.
        /// </summary>
        /// <param name="key">Resource key to format.</param>
        /// <returns>Quoted display string suitable for messages.</returns>
        public static string ToDisplayString(this ResourceKey key) {
            // Application and Name are compared ignoring case, so "App"/"app" shows only 'App'.
            if (!string.IsNullOrWhiteSpace(key.Name) && !string.Equals(key.Application, key.Name, StringComparison.OrdinalIgnoreCase)) {
                return $"'{key.Application}/{key.Name}'";
            }

            return $"'{key.Application}'";
        }
    }
}
