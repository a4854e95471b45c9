/*
 * A PropertyObject that nests other PropertyObjects under a category and group name; the child
 * list starts empty.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class Details : PropertyObject
{
    public Details()
    {
        Properties = [];
    }

    public List<PropertyObject> Properties { get; set; }
    public string CategoryName { get; set; }
    public string GroupName { get; set; }
}
