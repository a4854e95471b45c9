/*
 * Filter part that draws a status code select with an optional icon.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;
using System;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Loads StatusCodes.
    /// </summary>
    public class StatusCodePart : SelectDirectorPart
    {
        /// <summary>
        /// Passes "statusCode", so the single name is "statusCode" and the multiple name is
        /// "statusCodes".
        /// </summary>
        public StatusCodePart() : base("statusCode")
        {
        }

        /// <summary>
        /// The icon shown by the part.
        /// </summary>
        /// <value>String like '&lt;i class="fas fa-fw fa-lock"&gt;&lt;/i&gt;' or equivalent.</value>
        public string IconHelper { get; set; }
    }
}
