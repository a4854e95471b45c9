/*
 * Builds the Category records the DataPower agent reports under. Each record pairs an id from
 * DataPowerCategories with the matching DataPowerCategoryName and a fixed description. Every call
 * creates new objects, so a caller can change one without affecting another. The three
 * single-category factories and the health-check list share no state.
 */
namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.MonitoringAgent.DataPower.Models;

    using System.Collections.Generic;

    public static class CategoriesHelper
    {
        /// <summary>
        /// Each single-category factory returns one Category. CreateCategoryHealthCheck instead
        /// returns a list of three.
        /// </summary>
        public static Category CreateCategoryDataPower() =>
            new Category { CategoryId = DataPowerCategories.DataPower, Name = DataPowerCategoryName.DataPower, Description = "The SNMP connection to the DataPower appliance and its firmware" };

        public static Category CreateCategoryService() =>
            new Category { CategoryId = DataPowerCategories.Service, Name = DataPowerCategoryName.Service, Description = "The operational and administrative state of the appliance's objects" };

        /// <summary>
        /// This is the only category measured as a count over a time span. The others describe a
        /// connection, a state or a free amount.
        /// </summary>
        public static Category CreateCategoryNotificationRule() =>
            new Category { CategoryId = DataPowerCategories.NotificationRule, Name = DataPowerCategoryName.NotificationRule, Description = "The number of matching log notifications (SNMP traps) within a time span" };

        /// <summary>
        /// The health check categories: disk, memory and CPU.
        /// </summary>
        public static List<Category> CreateCategoryHealthCheck() => new List<Category>
        {
            new Category { CategoryId = DataPowerCategories.Disk, Name = DataPowerCategoryName.Disk, Description = "Free space of the encrypted, internal and temporary file systems" },
            new Category { CategoryId = DataPowerCategories.Memory, Name = DataPowerCategoryName.Memory, Description = "Free memory of the appliance" },
            new Category { CategoryId = DataPowerCategories.Cpu, Name = DataPowerCategoryName.Cpu, Description = "System usage (load) of the appliance" }
        };
    }
}
