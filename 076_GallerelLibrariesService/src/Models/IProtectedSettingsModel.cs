/*
 * Holds named protected settings as a string-to-string dictionary of values.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Service.Models
{
    public class IProtectedSettingsModel
    {
        public Dictionary<string, string> ProtectedValues { get; set; }

    }
}
