using System;
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Model.Api.v2
{
    /// <summary>
    /// Holds Metric action
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ExecuteAction
    {
        /// <summary>
        /// Name of Url for displaying button
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Http method that should be used.
        /// </summary>
        [DataMember]
        public string Method { get; set; }
        /// <summary>
        /// Http query string that should be used.
        /// </summary>
        [DataMember]
        public string Query { get; set; }

        /// <summary>
        /// Http body that should be used.
        /// </summary>
        [DataMember]
        public string Body { get ;set; }
    }
}
