namespace Gallerel.Libraries.Models.Generic.Converters
{
    /// <summary>
    /// Bit flags combined with |.
    /// </summary>
    public enum ProtectedStringConverterSettings // for item.Configuration
    {
        Default = 0,

        Encrypt = 0x1, // Encrypted value

        AsString = 0x8, // Defaults to rendering all values as JSON objects ({ ... }). Use this option to override this behavior and render all values as properties of type string (... )

        /// <summary>
        /// Encrypt | 0x2 gives 3, so it also carries the Encrypt bit.
        /// </summary>
        EncryptIncludeUsername = Encrypt | 0x2, // Include username to the encryption so that nobody can copy/paste the value to another machine/user to have access.
        /// <summary>
        /// When decryption fails, the original value is kept.
        /// </summary>
        IgnoreEncrypt = 0x4, // Special to just ignore encryption if value is already encrypted (Portal GET Configuration only). Try to decrypt. If decrypt fail ==> use original value

        /// <summary>
        /// 0x10 is 16, clear of the lower bits.
        /// </summary>
        Replace = 0x10, // Replaces the value with "####" if it start with ProtectedValueReplacement 

        Secure = 0x20, // Written protected, like Encrypt
        None = Default,
        All = Secure,
        CurrentVersionSerialization = 0x40,
        AddSensitiveDataExceptMasked = 0x80,
        Decrypt = IgnoreEncrypt, // reading decrypts what is encrypted
        ProtectedStringUnchanged = Secure, // Stored protected values are written as they are stored, never as plain text
        AddProtection = 0x100, // Incoming plain values are read into ProtectedString, to be protected when saved
        IncludeTransportSecurityNoEncryption = 0x200, // The incoming values came over the secured transport without encryption
        EncodeBase64 = 0x400,
        PartialSecrets = 0x800,
    }
}
