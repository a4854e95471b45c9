/*
 * Filter part that draws a service select with an optional icon.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;
using System;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Loads services.
    /// </summary>
    public class ServicePart : SelectDirectorPart
    {
        /// <summary>
        /// Passes "service", so the single name is "service" and the multiple name is "services".
        /// </summary>
        public ServicePart() : base("service")
        {
        }

        /// <summary>
        /// The icon shown by the part.
        /// </summary>
        /// <value>String like '&lt;i class="fas fa-fw fa-server"&gt;&lt;/i&gt;' or equivalent.</value>
        public string IconHelper { get; set; }
    }
}
