namespace Gallerel.Libraries.Models.Generic.Base.Data
{
    using System;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;
    using Gallerel.Libraries.Models.Generic.Base.Abstract;

    /// <summary>
    /// Protected String (used for Credentials used for Login to API:s, Databases etc)
    /// </summary>
    [Serializable]
    public sealed class ProtectedString : BaseProtectedString
    {
        /// <summary>
        /// Gets or sets the value, and clears the encrypted value.
        /// </summary>
        /// <value>
        /// The <see cref="string"/>.
        /// </value>
        public string Value
        {
            get => _value;
            set
            {
                // Setting Value clears EncryptedValue, so a new plain value never sits beside the
                // ciphertext of an old one.
                _value = value;
                this.EncryptedValue = null;
            }
        }

        /// <summary>Gets or sets the replacement dictionary value key.</summary>
        /// <value>The string.</value>
        [JsonIgnore]
        public string ReplacementValue
        {
            // Key into the replacement dictionary. It is kept out of JSON.
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedString"/> class.
        /// </summary>
        public ProtectedString()
        {
            this._value = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedString"/> class.
        /// </summary>        
        /// <param name="value">The value.</param>
        public ProtectedString(string value)
        {
            // Username, WasProtected and EncryptedValue keep their defaults of null, false and
            // null.
            this._value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedString"/> class.
        /// </summary>        
        /// <param name="value">The value.</param>
        /// <param name="username">The username.</param>
        /// <param name="wasProtected">if set to <c>true</c> [was protected].</param>
        /// <param name="encryptedValue">The encrypted value.</param>
        public ProtectedString(string value, string username, bool wasProtected, string encryptedValue)
        {
            // Writes _value directly instead of going through Value, so the given encryptedValue
            // is not cleared.
            this._value = value;
            this.Username = username;
            this.WasProtected = wasProtected;
            this.EncryptedValue = encryptedValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtectedString"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public ProtectedString(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>Gets the username.</summary>
        /// <value>The username.</value>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Username { get; }

        /// <summary>Gets a value indicating whether [protect input value].</summary>
        /// <value>The string.</value>
        [JsonIgnore]
        public bool WasProtected
        {
            // Get-only, so it is fixed by the four-argument constructor and false otherwise.
            get;
        }

        /// <summary>Gets or sets the encrypted value.</summary>
        /// <value>The string.</value>
        [JsonIgnore]
        public string EncryptedValue
        {
            // Changed only by the four-argument constructor and by the Value setter, which sets it
            // to null.
            get; private set;
        }

        /// <summary>Converts implicity to protected string <see cref="string"/> to <see cref="ProtectedString"/>.</summary>
        /// <param name="value">The string value.</param>
        /// <returns>The <see cref="ProtectedString"/>.</returns>
        public static implicit operator ProtectedString(string value)
        {
            // A null string maps to a null ProtectedString, not to a wrapper around null, so null
            // checks still hold after conversion.
            if (value == null)
            {
                return null;
            }

            return new ProtectedString(value);
        }

        /// <summary>Converts implicity to string <see cref="ProtectedString"/> to <see cref="string"/>.</summary>
        /// <param name="value">The protected string value.</param>
        /// <returns>The string.</returns>
        public static implicit operator string(ProtectedString value)
        {
            // A null ProtectedString converts to a null string, with no exception.
            return value?._value;
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public override string ToString()
        {
            // Returns the plain value, not EncryptedValue, so formatting or concatenating the
            // object yields the plain text. It returns null when unset.
            return this._value;
        }
    }
}
