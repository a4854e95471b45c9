using System;
using System.Collections.Generic;

using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.LogicApps.Models.Storage.Runs
{
    /// <summary>
    /// Persisted Logic App together with its runs.
    /// </summary>
    public class LogicAppStorage
    {
        public LogicAppStorage()
        {
        }

        /// <summary>
        /// An app whose runs could not be read (null) is stored without runs, which the source
        /// reports as a warning.
        /// </summary>
        public LogicAppStorage(LogicApp la)
        {
            this.Name = la.name;
            this.State = la.state;
            this.Id = la.id;
            this.Type = la.type;

            var LogicAppRuns = new List<LogicAppRunStorage>();

            foreach (var r in la.runs ?? new List<LogicAppRun>())
            {
                LogicAppRuns.Add(new LogicAppRunStorage(r));
            }

            this.Runs = la.runs == null ? null : LogicAppRuns;
        }

        public string Name { get; set; }

        public List<LogicAppRunStorage> Runs { get; set; }

        public string State { get; set; }

        public string Id { get; set; }

        public string Type { get; set; }
    }

}
