// The names the controllers' [Authorize] attributes spell policies with; each yields a policy name
// (or part of one) that Gallerel.Libraries.Authorization registers.
namespace Gallerel.WebAPICore
{
    public enum AppPolicies { Repository, Administrator }

    public static class GallerelAuthorizationPolicy
    {
        public const string Administrator = "Administrator";
        public const string Authenticated = "Authenticated";
    }
}

namespace Gallerel.WebApiCore
{
    public enum PolicyTemplate { Administrator }
}

namespace Gallerel.Libraries.Authorization.Constants
{
    public static class GallerelRoles
    {
        public const string Administrator = "Administrator";
        public const string Authenticated = "Authenticated";
    }

    public static class Areas
    {
        public const string Repository_A = "Repository_A";
        public const string Repository_C = "Repository_C";
        public const string Repository_M = "Repository_M";
    }

    public static class Controllers
    {
        public const string Repository_Maps = "Repository_Maps";
    }
}
