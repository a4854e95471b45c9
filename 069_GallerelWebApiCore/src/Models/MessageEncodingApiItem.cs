/*
 * Adds MessageEncodingId, the inherited MessageEncodingType cast to int and recomputed on each
 * read.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Models
{
    public class MessageEncodingApiItem : MessageEncodingInfo
    {
        public int MessageEncodingId => (int)MessageEncodingType;
    }
}
