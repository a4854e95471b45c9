namespace Gallerel.Libraries.Model.Product
{
    /// <summary>
    /// Contains a custom Key/Value property
    /// </summary>
    public class CustomProperty
    {
        /// <summary>
        /// The Key in the Key/Value pair.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The Value in the Key/Value pair. Depending on type this could be for example IsDefault=True to specify default server.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Extended information/description for this key and value combination.
        /// </summary>
        public string Description { get; set; }
    }
}
