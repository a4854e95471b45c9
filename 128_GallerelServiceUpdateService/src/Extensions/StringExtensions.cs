using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.Service.UpdateService
{
    public static class StringExtensions
    {
        /// <summary>
        /// The domain of DOMAIN\name or name@domain; empty for a local account name.
        /// </summary>
        public static string GetDomain(this string domainUser)
        {
            return new DomainUser(domainUser).GetDomain();
        }
    }
}
