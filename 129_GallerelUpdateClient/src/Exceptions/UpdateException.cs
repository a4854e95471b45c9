using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.UpdateClient.Exceptions
{
    /// <summary>
    /// An update of one or more parts failed; Items holds one Error per failed part.
    /// </summary>
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }

        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// The update service answered an artifact query with an error, carried in Error and Items.
    /// </summary>
    public class ArtifactInformationException : Exception
    {
        public ArtifactInformationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public Error Error { get; set; }

        public List<Item> Items { get; set; }
    }
}
