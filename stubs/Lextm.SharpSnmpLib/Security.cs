// Stands in for Lextm.SharpSnmpLib.Security (SNMPv3 users, authentication and privacy): settings holders only, as this stand-in has no USM.
namespace Lextm.SharpSnmpLib.Security
{
    public interface IAuthenticationProvider
    {
    }

    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        public static DefaultAuthenticationProvider Instance { get; } = new DefaultAuthenticationProvider();
    }

    public sealed class MD5AuthenticationProvider : IAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString phrase)
        {
        }
    }

    public sealed class SHA1AuthenticationProvider : IAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString phrase)
        {
        }
    }

    public interface IPrivacyProvider
    {
        OctetString EngineId { get; set; }
    }

    /// <summary>No privacy: messages would go in clear, authenticated by the given provider.</summary>
    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public DefaultPrivacyProvider(IAuthenticationProvider auth)
        {
        }

        public OctetString EngineId { get; set; }
    }

    /// <summary>DES privacy is not supported by this stand-in.</summary>
    public sealed class DESPrivacyProvider : IPrivacyProvider
    {
        public DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
        }

        public static bool IsSupported => false;

        public OctetString EngineId { get; set; }
    }

    /// <summary>AES privacy is not supported by this stand-in.</summary>
    public abstract class AESPrivacyProviderBase : IPrivacyProvider
    {
        public static bool IsSupported => false;

        public OctetString EngineId { get; set; }
    }

    public sealed class AESPrivacyProvider : AESPrivacyProviderBase
    {
        public AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
        }
    }

    public sealed class User
    {
        public User(OctetString name, IPrivacyProvider privacy)
        {
            Name = name;
            Privacy = privacy;
        }

        public OctetString Name { get; }
        public IPrivacyProvider Privacy { get; }
    }

    public sealed class UserRegistry
    {
        public UserRegistry(User[] users)
        {
            Users = users;
        }

        public User[] Users { get; }
    }
}
