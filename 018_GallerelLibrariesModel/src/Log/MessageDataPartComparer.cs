using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log
{
    public class MessageDataPartComparer : IEqualityComparer<MessageDataPart>
    {

        /// <summary>
        /// A part is identified by MessageGUID plus PartIndex, so parts of one message stay
        /// distinct.
        /// </summary>
        public bool Equals(MessageDataPart x, MessageDataPart y)
        {
            //Check whether the compared objects reference the same data.

            if (ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.

            if (x is null || y is null)
                return false;

            //Check whether the products' properties are equal.

            return x.MessageGUID == y.MessageGUID &&
                x.PartIndex == y.PartIndex;
        }

        public int GetHashCode(MessageDataPart obj)
        {
            // Hashing MessageGUID alone stays consistent with Equals, but all parts of one message
            // share a bucket.
            return obj.MessageGUID.GetHashCode();
        }
    }
}
