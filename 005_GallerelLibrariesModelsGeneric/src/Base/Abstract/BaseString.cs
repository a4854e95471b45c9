namespace Gallerel.Libraries.Models.Generic.Base.Abstract
{
    using System;
    using System.Runtime.Serialization;

    using Gallerel.Libraries.Models.Generic.Converters;

    using Newtonsoft.Json;

    /// <summary>
    /// Custom Serializable baseClass for Types extending <see cref="string"/>.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(TreatAsStringConverter))]
    public abstract class BaseString : ISerializable
    {
        /// <summary>The value.</summary>
        protected string _value;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BaseString()
        {
        }

        /// <summary>
        /// Required method for Serialization
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The "Value" key must match the one read by the serialization constructor.
            info.AddValue("Value", _value);
        }

        /// <summary>
        /// Serializable constructor.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public BaseString(SerializationInfo info, StreamingContext context)
        {
            // SerializationInfo.GetValue throws SerializationException when "Value" is absent, so
            // data written without that key cannot be read.
            _value = (string)info.GetValue("Value", typeof(string));
        }
    }
}
