using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// Hides the secrets an adapter address may carry before it is shown: the password of
    /// user:password@host and the values of password, pwd, secret, key and token settings.
    /// </summary>
    public static class CredentialMasker
    {
        private const string Mask_ = "****";

        private static readonly Regex UserInfoPassword = new Regex(@"(?<=://[^/:@\s]+:)[^@/\s]+(?=@)", RegexOptions.Compiled);

        private static readonly Regex SecretSetting = new Regex(@"(?<=\b(password|pwd|secret|sharedaccesskey|accountkey|key|token|sig)\s*=\s*)[^;&\s]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string Mask(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var masked = UserInfoPassword.Replace(value, Mask_);
            return SecretSetting.Replace(masked, Mask_);
        }
    }
}
