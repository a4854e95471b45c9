/*
 * Data shapes describing actions on resources, grouped by category and by application, with
 * DynamicValueAction bundling the three lists. Each resource type extends BaseResource, which
 * holds an integer id and a name, and adds the names of the groups it belongs to.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.DynamicValues.Control
{
    public abstract class BaseResource
    {
        public int ResourceId { get; set; }
        public string Name { get; set; }
    }

    public class ControlApplication
    {
        public string Name { get; set; }

        public string Action { get; set; }

        public List<ControlApplicationResource> Resources { get; set; }

    }

    public class ControlApplicationResource : BaseResource
    {
        public string CategoryName { get; set; }
    }

    public class ControlCategory
    {
        public string Name { get; set; }

        public string Action { get; set; }

        public List<ControlCategoryResource> Resources { get; set; }
    }

    public class ControlCategoryResource : BaseResource
    {
        public string ApplicationName { get; set; }
    }

    public class ControlResource : BaseResource
    {

        public string Action { get; set; }
        public string CategoryName { get; set; }
        public string ApplicationName { get; set; }
    }

    public class DynamicValueAction
    {
        /// <summary>
        /// None of these lists is initialized, so each stays null until assigned.
        /// </summary>
        public List<ControlResource> Resources { get; set; }

        public List<ControlCategory> Categories { get; set; }

        public List<ControlApplication> Applications { get; set; }
    }
}
