using System;
using System.Collections.Generic;

using IM.Libraries.Azure.Utils.Models.LogicApps;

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
        /// The app's runs must not be null, because they are iterated without a check.
        /// </summary>
        public LogicAppStorage(LogicApp la)
        {
            this.Name = la.name;
            this.State = la.state;
            this.Id = la.id;
            this.Type = la.type;

            var LogicAppRuns = new List<LogicAppRunStorage>();

            foreach (var r in la.runs)
            {
                LogicAppRuns.Add(new LogicAppRunStorage(r));
            }

            this.Runs = LogicAppRuns;
        }

        public string Name { get; set; }

        public List<LogicAppRunStorage> Runs { get; set; }

        public string State { get; set; }

        public string Id { get; set; }

        public string Type { get; set; }
    }

}
