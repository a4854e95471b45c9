/*
 * Trial state and an optional expiry. By default the product is not a trial and has no expiration
 * date.
 */
using Gallerel.Libraries.AspNetCore.Helpers;
using System;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public class ProductStatus
    {
        public bool IsTrial { get; set; } = false;
        public DateTime? ExpirationDate { get; set; } = null;
    }
}
