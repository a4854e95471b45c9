using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    /// <summary>
    /// Matches on name and URI without regard to case, plus the application id; a null id counts as
    /// 0.
    /// </summary>
    public class WebServiceComparer : IEqualityComparer<WebService>
    {
        public bool Equals(WebService x, WebService y)
        {
            //Check whether the objects are the same object.
            if (ReferenceEquals(x, y)) return true;

            //Check whether either object is null.
            if (x == null || y == null)
                return false;

            return string.Compare(x.Name, y.Name, true) == 0 && string.Compare(x.Uri, y.Uri, true) == 0 && x.ApplicationId.GetValueOrDefault() == y.ApplicationId.GetValueOrDefault();
        }

        public int GetHashCode(WebService obj)
        {
            // The hash ignores case like Equals, so "Api" and "api" hash the same.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}{1}{2}", obj.Name, obj.Uri, obj.ApplicationId.GetValueOrDefault()));
        }
    }

    /// <summary>
    /// Same as WebServiceComparer but ignores the URI.
    /// </summary>
    public class WebServiceNameApplicationComparer : IEqualityComparer<WebService>
    {
        public bool Equals(WebService x, WebService y)
        {
            //Check whether the objects are the same object.
            if (ReferenceEquals(x, y)) return true;

            //Check whether either object is null.
            if (x == null || y == null)
                return false;

            return string.Compare(x.Name, y.Name, true) == 0 && x.ApplicationId.GetValueOrDefault() == y.ApplicationId.GetValueOrDefault();
        }

        public int GetHashCode(WebService obj)
        {
            // Name and id are joined with no separator, so name "a1" with id 0 and name "a" with
            // id 10 give the same string.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}{1}", obj.Name, obj.ApplicationId.GetValueOrDefault()));
        }
    }
}
