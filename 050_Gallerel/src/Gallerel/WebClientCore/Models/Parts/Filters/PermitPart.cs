using Gallerel.WebClientCore.Models.Parts.Filters.Base;
using System;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Loads permits.
    /// </summary>
    public class PermitPart : SelectDirectorPart
    {
        /// <summary>
        /// The icon shown by the part.
        /// </summary>
        /// <value>String like '&lt;i class="fas fa-fw fa-lock"&gt;&lt;/i&gt;' or equivalent.</value>
        public string IconHelper { get; set; }
    }
}
