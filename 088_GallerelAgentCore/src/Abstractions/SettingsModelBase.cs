/*
 * Settings models: a base of agent options, a generic wrapper that pairs agent settings of a
 * chosen type with a logging section, and a logging holder whose level object is created on
 * construction.
 */
using System;

namespace Gallerel.Agent.Core.Abstractions
{
    public class SettingsModelBase
    {
        public required string Environment { get; set; }

        /// <summary>
        /// HTTPS enforcement is on unless a caller turns it off.
        /// </summary>
        public bool EnforceHttps { get; set; } = true;

        public bool Debug { get; set; }

        public bool ExtendedDebug { get; set; }

        public required string CultureInfo { get; set; }

        public required string Version { get; set; }

    }

    public class AgentSettingsModel<T, TLOGGING>
        where T : SettingsModelBase
        where TLOGGING : class, new()
    {

        public AgentSettingsModel()
        {
            
        }

        public required T AgentSettings { get; set; }

        public required Logging<TLOGGING> Logging { get; set; }
    }


    public class Logging<TLOGGING> where TLOGGING : class, new()
    {

        /// <summary>
        /// The new() constraint lets the level object exist before any binding, so LogLevel is not
        /// null by default.
        /// </summary>
        public TLOGGING LogLevel { get; set; } = new TLOGGING();

    }
}
