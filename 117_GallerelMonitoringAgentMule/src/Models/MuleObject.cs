using System.Collections.Generic;
using Gallerel.MonitoringAgent.Mule.Models.ExtendedContracts;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Mule.Models
{
    public class MuleObject : MuleObjectBase
    {
        public class MuleObjectComparer : IEqualityComparer<MuleObject>
        {
            public bool Equals(MuleObject x, MuleObject y)
            {
                //Check whether the compared objects reference the same data.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                //Check whether any of the compared objects is null.
                if (x == null || y == null)
                {
                    return false;
                }

                //Check whether the MuleObject' properties are equal.
                return Strings.Compare(x.Name, y.Name, true) && Strings.Compare(x.Address, y.Address, true);
            }

            // If Equals() returns true for a pair of objects 
            // then GetHashCode() must return the same value for these objects.

            public int GetHashCode(MuleObject obj)
            {
                // Case is ignored so that objects which compare equal also hash the same.
                return (obj.Name + obj.Address).ToUpperInvariant().GetHashCode();

            }
        }
    }


}
