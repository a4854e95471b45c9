/*
 * Four states marked Serializable; OK is 0 and therefore the default value.
 */
using System;

namespace Gallerel.Libraries.Model.Config.Types
{
    [Serializable]
    public enum C4OperationalState
    {
        OK = 0,
        Warning = 1,
        Error = 2,
        Unavailable = 3
    }
}
